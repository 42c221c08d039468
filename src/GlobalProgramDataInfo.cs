/*
 * Holds the global program data read from a device. It answers whether a program index counts as
 * valid and whether the autoswitch program is hidden, meaning it is set but its bit is missing
 * from the valid-programs mask.
 */
namespace TorreVik.Eulear.EulearApi
{
    class GlobalProgramDataInfo
    {
        public GlobalProgramDataInfo(int validProgramsMask, int autoswitchProgramIndex, decimal startupDelaySeconds)
        {
            ValidProgramsMask = validProgramsMask;
            AutoswitchProgramIndex = autoswitchProgramIndex;
            StartupDelaySeconds = startupDelaySeconds;
        }

        public int ValidProgramsMask { get; private set; }

        public int AutoswitchProgramIndex { get; private set; }

        public decimal StartupDelaySeconds { get; private set; }

        public bool IsValidProgramIndex(int programIndex)
        {
            // Bit n of the mask marks program n as valid. For example, index 2 gives bitmask 4.
            // Mask 5 (0b101) fails that test, yet the result is still true if 2 is the autoswitch
            // index.
            int programBitmask = 1 << programIndex;
            bool maskBased = (ValidProgramsMask & programBitmask) == programBitmask;
            bool autoBased = AutoswitchProgramIndex == programIndex;
            return maskBased || autoBased;
        }

        public bool IsAutoswitchProgramIndexHidden()
        {
            // A negative index means there is no autoswitch program. It is checked first because
            // in C# a negative shift count wraps to a high bit rather than failing.
            if (AutoswitchProgramIndex < 0)
            {
                return false;
            }
            int programBitmask = 1 << AutoswitchProgramIndex;
            bool maskBased = (ValidProgramsMask & programBitmask) == programBitmask;
            return !maskBased;
        }
    }
}
