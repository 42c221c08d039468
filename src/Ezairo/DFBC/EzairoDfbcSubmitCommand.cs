/*
 * Builds the data words for DFBC command 0x800052: a mode word, a bulk-delay word and, when speed
 * exponents are given, the fast and slow exponents. The constructor stores its inputs and
 * validates them at once, so an invalid command throws before CreateDataToSubmit can run. The
 * mode-word table also serves the fitting-table record action in both directions, through
 * GetModeWordForMode and GetModeForModeWord.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.DFBC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PropertyItems;
    using PropertyItems.Choices;

    using Utilities;

    internal class EzairoDfbcSubmitCommand
    {
        public const int CommandId = 0x800052;

        /// <summary>
        /// Every mode has a distinct word, so the reverse lookup in GetModeForModeWord finds at
        /// most one mode.
        /// </summary>
        private static readonly IDictionary<DfbcModeChoice, long> ModeWordByChoice =
            new Dictionary<DfbcModeChoice, long>
            {
                { DfbcModeChoice.FastFbc, 0x09 }, // Fast DPFBC
                { DfbcModeChoice.SlowFbc, 0x01 }, // Slow DPFBC
                { DfbcModeChoice.FastStrongDfbc, 0x0F }, // Fast Strong DPFBC
                { DfbcModeChoice.SlowStrongDfbc, 0x07 }, // Slow Strong DPFBC
                { DfbcModeChoice.FastWeakDfbc, 0x0B }, // Fast Weak DPFBC
                { DfbcModeChoice.SlowWeakDfbc, 0x03 }, // Slow Weak DPFBC
            };

        /// <summary>
        /// Largest bulk-delay DSP word allowed; it sets the microsecond limit in
        /// ThrowIfBulkDelayInvalid and bounds the converted word.
        /// </summary>
        private const int MaxDspBulkDelay = 15;

        /// <summary>
        /// Null when no configurable exponents exist; this decides whether two or four words are
        /// sent.
        /// </summary>
        private Tuple<decimal, decimal> FastAndSlowSpeedExponent;

        public EzairoDfbcSubmitCommand(bool enabled, DfbcModeChoice mode, int bulkDelay_us, decimal sampleRateHz, Tuple<decimal, decimal> fastAndSlowSpeedExponent)
        {
            Enabled = enabled;
            Mode = mode;
            BulkDelay_us = bulkDelay_us;
            SampleRateHz = sampleRateHz;
            FastAndSlowSpeedExponent = fastAndSlowSpeedExponent;

            ThrowIfBulkDelayInvalid();
            ThrowIfFastSlowModeInvalid(fastAndSlowSpeedExponent);
        }

        private decimal SampleRateHz { get; set; }

        private bool Enabled { get; set; }

        private DfbcModeChoice Mode { get; set; }

        private int BulkDelay_us { get; set; }

        private void ThrowIfBulkDelayInvalid()
        {
            var minBulkDelay_us = 0;
            // The upper limit in microseconds is 15 + 1 sample periods, truncated; at 32000 Hz
            // that is 16 * 1000000 / 32000 = 500 us.
            var maxBulkDelay_us = (int)decimal.Truncate((MaxDspBulkDelay + 1) * 1000000M / SampleRateHz);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "Fbc Bulk Delay Calibration",
                "us",
                BulkDelay_us,
                minBulkDelay_us,
                maxBulkDelay_us);
        }

        /// <summary>
        /// Each exponent, when given, is checked by ExceptionMethods against the range 6 to 16.
        /// </summary>
        private void ThrowIfFastSlowModeInvalid(Tuple<decimal, decimal> fastSlowSpeedExponent)
        {
            if (null != fastSlowSpeedExponent)
            {
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                    "Fast Speed Exponent",
                    "",
                    fastSlowSpeedExponent.Item1,
                    6,
                    16);
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                    "Slow Speed Exponent",
                    "",
                    fastSlowSpeedExponent.Item2,
                    6,
                    16);
            }
        }

        public int GetCommandId() { return CommandId; }

        public IEnumerable<long> CreateDataToSubmit()
        {
            // Word order is mode, bulk delay, fast exponent, slow exponent, and the exponents are
            // truncated to int.
            if (null != FastAndSlowSpeedExponent)
            {
                return new List<long>
                       {
                           GetModeWord(),
                           BulkDelayMicrosecondsToDspWord(BulkDelay_us),
                           (int)FastAndSlowSpeedExponent.Item1,
                           (int)FastAndSlowSpeedExponent.Item2,
                        };
            }
            else
            {
                return new List<long>
                       {
                           GetModeWord(),
                           BulkDelayMicrosecondsToDspWord(BulkDelay_us),
                        };
            }
        }

        private int BulkDelayMicrosecondsToDspWord(decimal bulkDelay_us)
        {
            // Microseconds times sample rate gives a count of samples, truncated; 500 us at 16000
            // Hz gives 8. A word outside 0 to 15 is rejected.
            var dspWord = (int)decimal.Truncate(bulkDelay_us * .000001M * SampleRateHz);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "BulkDelay dsp word",
                string.Empty,
                dspWord,
                0,
                MaxDspBulkDelay);

            return dspWord;
        }

        private long GetModeWord()
        {
            // A disabled command sends mode word 0 whatever its mode, so the table is consulted
            // only when the command is enabled.
            if (Enabled)
            {
                return ModeWordByChoice[Mode];
            }
            else
            {
                return 0x00;
            }
        }

        /// <summary>
        /// A mode missing from the table makes the dictionary lookup throw.
        /// </summary>
        public static long GetModeWordForMode(DfbcModeChoice mode)
        {
            return ModeWordByChoice[mode];
        }

        public static DfbcModeChoice GetModeForModeWord(long modeWord)
        {
            // DefaultIfEmpty(null) makes an unknown word, such as the 0 written for a missing
            // mode, return null instead of throwing.
            return ModeWordByChoice
                .Where(kv => kv.Value == modeWord)
                .Select(kv => kv.Key)
                .DefaultIfEmpty(null)
                .First();
        }
    }
}
