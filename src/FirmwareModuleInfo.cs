/*
 * Pairs a module identifier with its version. Create builds both from five integers, and ToString
 * joins them, for example 0x1A.2 v1.4.0.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal class FirmwareModuleInfo
    {
        public FirmwareModuleInfo(FirmwareModuleIdentifier identifier, FirmwareModuleVersion version)
        {
            ModuleIdentifier = identifier;
            ModuleVersion = version;
        }

        /// <summary>
        /// Both properties have public setters, unlike the identifier and version objects they
        /// hold.
        /// </summary>
        public FirmwareModuleIdentifier ModuleIdentifier { get; set; }

        public FirmwareModuleVersion ModuleVersion { get; set; }

        public static FirmwareModuleInfo Create(int moduleNumber, int variantNumber, int version, int revision, int update)
        {
            return new FirmwareModuleInfo(new FirmwareModuleIdentifier(moduleNumber, variantNumber), new FirmwareModuleVersion(version, revision, update));
        }

        public override string ToString()
        {
            return string.Format("{0} v{1}", ModuleIdentifier, ModuleVersion);
        }
    }
}
