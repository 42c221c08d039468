/*
 * Checks AFS settings and encodes them as the 20-bit word list sent under command 159. The
 * constructor stores the values and checks them at once, but only when enabled: disabled settings
 * skip every check and encode as a single 0 word. Frequencies become bin indices through the FFT
 * bin width, and the suppression time becomes a count of FFT windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.AFS
{
    internal class WolverineAfsSubmitCommand
    {
        public const int CommandId = 159;

        public WolverineAfsSubmitCommand(decimal sampleRateHz, int numberOfFftBins, bool enabled,
            AfsModeChoice mode,
            decimal lowFrequencyHz, decimal highFrequencyHz, decimal suppressionTime_s)
        {
            FftBins = new FftBins(sampleRateHz, numberOfFftBins);
            Enabled = enabled;
            Mode = mode;
            LowFrequencyHz = lowFrequencyHz;
            HighFrequencyHz = highFrequencyHz;
            SuppressionTime_s = suppressionTime_s;
            ThrowIfParametersInvalid();
        }

        private FftBins FftBins { get; set; }
        private bool Enabled { get; set; }
        private AfsModeChoice Mode { get; set; }
        private decimal LowFrequencyHz { get; set; }
        private decimal HighFrequencyHz { get; set; }
        private decimal SuppressionTime_s { get; set; }

        /// <summary>
        /// Frequencies must lie at least half a bin above 0 Hz and half a bin below Nyquist; both
        /// bounds are recomputed from FftBins on each read.
        /// </summary>
        private decimal MinimumFrequencyHz
        {
            get { return FftBins.FrequencyHalfBinWidthHz(); }
        }

        private decimal MaximumFrequencyHz
        {
            get { return FftBins.NyquistRateHz - FftBins.FrequencyHalfBinWidthHz(); }
        }

        public int GetCommandId()
        {
            return CommandId;
        }

        private void ThrowIfParametersInvalid()
        {
            if (!Enabled)
                return;
            ThrowIfSuppressionTimeOutOfRange();
            ThrowIfLowOrHighFrequenciesOutOfRange();
        }

        private void ThrowIfSuppressionTimeOutOfRange()
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Suppression Time", "seconds", SuppressionTime_s, 1, 255);
        }

        private void ThrowIfLowOrHighFrequenciesOutOfRange()
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("High Frequency", "Hz", HighFrequencyHz,
                MinimumFrequencyHz, MaximumFrequencyHz);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Low Frequency", "Hz", LowFrequencyHz, MinimumFrequencyHz, MaximumFrequencyHz);
            ExceptionMethods.ThrowInvalidOperationIfValuesOutOfOrder("Low Frequency", "High Frequency", "Hz", LowFrequencyHz, HighFrequencyHz);
            // Runs after the range and order checks and catches spans that round to zero bins,
            // such as a low frequency equal to the high one.
            ThrowIfBinCountWouldBeZero();
        }

        private void ThrowIfBinCountWouldBeZero()
        {
            if (GetBinCountWord() < 1)
            {
                throw new InvalidOperationException(string.Format("High and Low frequencies " +
                    "should be separated by at least {0} Hz.  Currently the separation is " +
                    "{1}-{2}={3} Hz.",
                    FftBins.FrequencyHalfBinWidthHz(),HighFrequencyHz,LowFrequencyHz,HighFrequencyHz-LowFrequencyHz));
            }
        }

        public IEnumerable<long> Create20BitDataToSubmit()
        {
            if (!Enabled)
                return new long[] {0};
            // Word order is 1 for enabled, first bin, bin count, window count, mode word; for
            // example with a 125 Hz bin width, 1000 to 3000 Hz gives first bin 8 and a count of
            // 16.
            return new[]
            {
                1,
                GetFirstBinWord(),
                GetBinCountWord(),
                GetNumberOfWindowsWord(),
                GetModeWord()
            };
        }

        private long GetFirstBinWord()
        {
            return ToBinCount(LowFrequencyHz);
        }

        private long ToBinCount(decimal frequencyHz)
        {
            return CommonMath.StandardRound((double) (frequencyHz / FftBins.FrequencyBinWidthHz()));
        }

        private long GetBinCountWord()
        {
            return ToBinCount(HighFrequencyHz - LowFrequencyHz);
        }

        private long GetNumberOfWindowsWord()
        {
            // Windows = suppression time * sample rate / bins; 2 s at 16000 Hz with 128 bins gives
            // 250.
            return CommonMath.StandardRound((double) (SuppressionTime_s * FftBins.SampleRateHz / FftBins.NumberOfBins));
        }

        private long GetModeWord()
        {
            // Mode has to be One or Two, the only keys in the table; any other key fails the
            // lookup.
            return ModeWordByChoice[Mode];
        }

        public static long GetModeWordForMode(AfsModeChoice mode)
        {
            return ModeWordByChoice[mode];
        }

        public static AfsModeChoice GetModeForModeWord(long modeWord)
        {
            // Reverse lookup over the table; an unknown word gives null instead of throwing, so 3
            // yields null while 2 yields Two.
            var mode = ModeWordByChoice.Where(kv1 => kv1.Value == modeWord).Select(kv => kv.Key).DefaultIfEmpty(null).First();
            return mode;
        }

        private static readonly IDictionary<AfsModeChoice, long> ModeWordByChoice =
            new Dictionary<AfsModeChoice, long>
            {
                {
                    AfsModeChoice.One,
                    1
                },
                {
                    AfsModeChoice.Two,
                    2
                }
            };
    }
}
