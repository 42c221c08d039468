/*
 * Pairs a module number with a variant. ToString prints both in hex, so module 26 variant 2 gives
 * 0x1A.2.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal class FirmwareModuleIdentifier
    {
        public FirmwareModuleIdentifier(int moduleNumber, int variant)
        {
            ModuleNumber = moduleNumber;
            Variant = variant;
        }

        public int ModuleNumber { get; private set; }

        public int Variant { get; private set; }

        public override string ToString()
        {
            return string.Format("0x{0:X}.{1:X}", ModuleNumber, Variant);
        }
    }
}
