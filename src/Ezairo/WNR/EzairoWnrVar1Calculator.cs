/*
 * Extends the Var0 wind-noise calculator with a dual-mic chi-squared detection threshold. All
 * other parameters pass to the base unchanged, and the third base argument is fixed at 0m.
 */
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    internal class EzairoWnrVar1Calculator : EzairoWnrVar0Calculator
    {
        public EzairoWnrVar1Calculator(FftBins fftBins, int[] inputCal, int[] gainAdjust, bool wnrEnabled,
            bool dualMicEnabled, int dualMicDetectionThreshold, decimal dualMicDetectionChiSquaredThreshold, 
            int suppressionTimeConstantms, int numLowFrequencySuppressionBins, decimal lowFrequencyCompressionRatio,
            decimal highFrequencyCompressionRatio, int[] singleMicDetectionThresholds, int[] kneePoints)
            : base(fftBins, inputCal, 0m, gainAdjust, wnrEnabled, dualMicEnabled, dualMicDetectionThreshold,
            suppressionTimeConstantms, numLowFrequencySuppressionBins, lowFrequencyCompressionRatio, highFrequencyCompressionRatio, singleMicDetectionThresholds, kneePoints)
        {
            DualMicDetectionChiSquaredThreshold = dualMicDetectionChiSquaredThreshold;
        }

        private decimal DualMicDetectionChiSquaredThreshold { get; set; }

        /// <summary>
        /// Replaces the base value for config word 2 with the threshold in 4096ths, rounded to a
        /// whole number: 2.5 gives 10240, and the 0 to 10 range checked by the submit actions maps
        /// to 0 to 40960.
        /// </summary>
        protected override long GetConfigWord2DualMicDetectionMicMatchOrChiSquaredThreshold()
        {
            return (long)CommonMath.StandardRound(4096 * DualMicDetectionChiSquaredThreshold, 0);
        }
    }
}
