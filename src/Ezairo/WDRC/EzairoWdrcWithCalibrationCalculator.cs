/*
 * Back-converts WDRC settings read from the device by reusing EzairoWdrcCalculator with
 * calibration taken out. Front input calibration, output calibration and gain adjust are passed as
 * all-zero arrays with one entry per FFT bin, and the FFT gain is overridden to 0. Output-limiting
 * thresholds are lowered by 30 before reaching the base, undoing the offset that
 * EzairoWdrcWithCalibrationAfterSetRecordDataAction adds when it reads them.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    using TorreVik.Eulear.Utilities;
    using System.Linq;

    /// <summary>
    /// Class which performs WDRC Module calculations. Extends the standard WDRC calculator to handle the back conversion 
    /// calculations required in the 
    /// <see cref="EzairoWdrcWithCalibrationAfterSetRecordDataAction"/>. 
    ///</summary>
    internal class EzairoWdrcWithCalibrationCalculator : EzairoWdrcCalculator
    {
        /// <summary>
        /// The remaining arguments keep the base order, with the three per-bin arrays created here
        /// instead of being passed in. For example, an output-limiting threshold of 100 reaches the
        /// base as 70.
        /// </summary>
        public EzairoWdrcWithCalibrationCalculator(
            FftBins fftBins,
            bool outputLimitingEnabled,
            int[] binGains,
            int[] startBins,
            int[] expanderAttacks,
            int[] expanderReleases,
            decimal[] expanderCompressionRatios,
            int[][] inputKneePointThresholds,
            int[][] inputKneePointAttacks,
            int[][] inputKneePointReleases,
            decimal[][] inputKneePointCompressionRatios,
            int[] outputLimitingKneePointThresholds,
            int[] outputLimitingKneePointAttacks,
            int[] outputLimitingKneePointReleases,
            decimal[] outputLimitingKneePointCompressionRatios) : base(
                fftBins,
                new int[fftBins.NumberOfBins],
                new int[fftBins.NumberOfBins],
                new int[fftBins.NumberOfBins],
                outputLimitingEnabled,
                binGains,
                startBins,
                expanderAttacks,
                expanderReleases,
                expanderCompressionRatios,
                inputKneePointThresholds,
                inputKneePointAttacks,
                inputKneePointReleases,
                inputKneePointCompressionRatios,
                outputLimitingKneePointThresholds.Select(x => x - 30).ToArray(),
                outputLimitingKneePointAttacks,
                outputLimitingKneePointReleases,
                outputLimitingKneePointCompressionRatios)
        {
        }

        /// <summary>
        /// Replaces the base FFT gain with zero, in line with the zeroed calibration and
        /// gain-adjust arrays passed to the base.
        /// </summary>
        protected override decimal CalculateFftGain()
        {
            return 0m;
        }
    }
}
