using System;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// WNR tuning for each suppression strength, shared by the Ezairo and Wolverine WNR modules.
    /// Tables run from VeryWeak to VeryStrong, the order of WnrSuppressionStrengthChoice.Index, so
    /// a stronger choice suppresses more bins, compresses harder, and starts at lower levels.
    /// </summary>
    internal static class WnrPresets
    {
        private static readonly decimal[] LowFrequencySuppressionUpperFrequenciesHz = { 500m, 750m, 1000m, 1500m, 2000m };
        private static readonly decimal[] LowFrequencyCompressionRatios = { 1.5m, 2.0m, 3.0m, 4.0m, 6.0m };
        private static readonly decimal[] HighFrequencyCompressionRatios = { 1.0m, 1.2m, 1.5m, 2.0m, 2.5m };
        private static readonly int[] SingleMicDetectionThresholds_dBSPL = { 80, 75, 70, 65, 60 };
        private static readonly int[] KneePoints_dBSPL = { 70, 65, 60, 55, 50 };

        /// <summary>
        /// The suppressed bins are those lying wholly below the strength's upper frequency, with
        /// a bin width of (sampleRate / 2) / numberOfFftBins, kept within 1 to numberOfFftBins - 1.
        /// There is one knee point per FFT bin, and one single-mic threshold per low bin from bin 0:
        /// numberOfFftBins × 3 / 32 of them (at least one), the count that the Ezairo WNR record
        /// sizes hold for 32, 64 and 128 bins; 12 at 128 bins fill one 12-word Wolverine command.
        /// Ratios have one decimal place and levels fit 7 bits, so the presets survive the record
        /// data round trip.
        /// </summary>
        public static WnrPreset GetPresetFor(WnrSuppressionStrengthChoice strength, int numberOfFftBins, decimal sampleRateHz)
        {
            var index = strength.Index;
            var binWidthHz = sampleRateHz / 2 / numberOfFftBins;
            var numLowFrequencySuppressionBins = (int)(LowFrequencySuppressionUpperFrequenciesHz[index] / binWidthHz);
            numLowFrequencySuppressionBins = Math.Max(1, Math.Min(numberOfFftBins - 1, numLowFrequencySuppressionBins));

            return new WnrPreset(
                numLowFrequencySuppressionBins,
                LowFrequencyCompressionRatios[index],
                HighFrequencyCompressionRatios[index],
                Enumerable.Repeat(SingleMicDetectionThresholds_dBSPL[index], Math.Max(1, numberOfFftBins * 3 / 32)),
                Enumerable.Repeat(KneePoints_dBSPL[index], numberOfFftBins));
        }
    }
}
