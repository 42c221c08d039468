/*
 * Holds the PowerIn channel count of 16, plus command codes for writing the configuration and
 * per-channel bin counts and for reading those back along with per-channel log2 power.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.PowerIn
{
    internal static class EzairoPowerInConstants
    {
        public const int NumChannels = 16;

        public const int WriteConfigCommand = 0x8004A2;
        public const int WriteChannelNumBinsCommand = 0x8014A2;

        public const int ReadConfigCommand = 0x8204A2;
        public const int ReadChannelNumBinsCommand = 0x8214A2;
        public const int ReadChannelLog2PowerCommand = 0x8224A2;
    }
}
