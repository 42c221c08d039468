/*
 * Holds a three-part version and compares it against bounds.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal class FirmwareModuleVersion
    {
        public FirmwareModuleVersion(int version, int revision, int update)
        {
            Version = version;
            Revision = revision;
            Update = update;
        }

        public int Version { get; private set; }

        public int Revision { get; private set; }

        public int Update { get; private set; }

        public bool IsWithin(int minRevision, int maxUpdate)
        {
            // Version itself is ignored. For 2.3.1, IsWithin(3, 1) is true and IsWithin(4, 5) is
            // false.
            return Update <= maxUpdate && Revision >= minRevision;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", Version, Revision, Update);
        }
    }
}
