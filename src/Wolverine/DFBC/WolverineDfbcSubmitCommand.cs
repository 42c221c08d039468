/*
 * Checks and encodes a feedback-cancellation submit request as 20-bit data words for command 95.
 * The constructor stores the flags, mode and bulk delay and validates them at once, so an invalid
 * request throws before any words are built. Create20BitDataToSubmit then yields either a single 0
 * word or a mode word followed by the bulk delay. The static helpers translate between mode
 * choices and mode words through the same table.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.DFBC
{
    using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
    using TorreVik.Eulear.Utilities;
    using System.Collections.Generic;
    using System.Linq;
    using static TorreVik.Eulear.Utilities.ExceptionMethods;

    internal class WolverineDfbcSubmitCommand
    {
        public const int CommandId = 95;
        /// <summary>
        /// All six words differ, so the reverse lookup in GetModeForModeWord finds at most one
        /// choice.
        /// </summary>
        private static readonly IDictionary<DfbcModeChoice, long> ModeWordByChoice =
            new Dictionary<DfbcModeChoice, long>()
            {
                { DfbcModeChoice.FastFbc, 1 },
                { DfbcModeChoice.SlowFbc, 3 },
                { DfbcModeChoice.FastStrongDfbc, 5 },
                { DfbcModeChoice.SlowStrongDfbc, 7 },
                { DfbcModeChoice.FastWeakDfbc, 13 },
                { DfbcModeChoice.SlowWeakDfbc, 15 },
            };

        public WolverineDfbcSubmitCommand(bool enabled, DfbcModeChoice mode, int bulkDelay, bool isFbc)
        {
            this.IsFbc = isFbc;
            this.Enabled = enabled;
            Mode = mode;
            BulkDelay = bulkDelay;
            ThrowIfParametersInvalid();
        }

        private bool IsFbc { get; set; }

        private bool Enabled { get; set; }

        private DfbcModeChoice Mode { get; set; }

        private int BulkDelay { get; set; }

        /// <summary>
        /// True when no mode was given.
        /// </summary>
        private bool IsFbcOrDfbc => Mode == null;

        private void ThrowIfParametersInvalid()
        {
            // Disabled with no mode skips validation entirely, so any bulk delay is accepted, and
            // it is never sent.
            if (!Enabled && IsFbcOrDfbc)
            {
                return;
            }

            ThrowIfFbcAndModeProvided();
            ThrowIfBulkDelayInvalid();
        }

        private void ThrowIfFbcAndModeProvided()
        {
            if (IsFbc && Mode != null)
            {
                throw new System.InvalidOperationException("Fbc does not support different modes.");
            }
        }

        private void ThrowIfBulkDelayInvalid()
        {
            // FBC uses bounds 0 and 15, and any other request uses 5 and 9; these checks also run
            // when disabled but a mode is given.
            int lowerBound = IsFbc ? 0 : 5;
            int upperBound = IsFbc ? 15 : 9;

            ThrowInvalidOperationIfValueOutOfRange(
                "Bulk Delay",
                string.Empty,
                BulkDelay,
                lowerBound,
                upperBound);
        }

        public int GetCommandId()
        {
            return CommandId;
        }

        public IEnumerable<long> Create20BitDataToSubmit()
        {
            if (!Enabled && IsFbcOrDfbc)
            {
                return new long[] { 0 };
            }

            long modeWord = GetModeWord();

            return new long[] { modeWord, BulkDelay };
        }

        private long GetModeWord()
        {
            // Enabled is false here only when a mode is set, giving words {0, BulkDelay}; enabled
            // without a mode gives 1, the same word as FastFbc.
            if (!Enabled)
            {
                return 0;
            }

            if (!IsFbcOrDfbc)
            {
                // A mode missing from the table throws KeyNotFoundException, as it does in
                // GetModeWordForMode.
                return ModeWordByChoice[Mode];
            }

            return 1;
        }

        public static long GetModeWordForMode(DfbcModeChoice mode)
        {
            return ModeWordByChoice[mode];
        }

        public static DfbcModeChoice GetModeForModeWord(long modeWord)
        {
            // DefaultIfEmpty(null) lets First return null instead of throwing when no choice has
            // that word, e.g. for 0 or 2.
            return ModeWordByChoice
                .Where(kv => kv.Value == modeWord)
                .Select(kv => kv.Key)
                .DefaultIfEmpty(null)
                .First();
        }
    }
}
