/*
 * Turns DDM fitting settings and calibration readings into fixed-point words, most of them scaled
 * by 524288 (2^19) and rounded. The constructor only stores the settings and builds a calibration
 * interpreter over the FFT bins. Each public Get...Word method then derives its word on its own,
 * so no call order is needed. Several words are clipped to the signed 20-bit range -524288..524287
 * and masked to 20 bits, and the three high-pass coefficients share the decay from
 * GetDecayBetweenSamples.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.DDM
{
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.Utilities;
    using System;
    using System.Linq;

    internal class WolverineDdmCalculator
    {
        public WolverineDdmCalculator(
            FftBins fftBins,
            PropertyGroup calibration,
            int omniThresholddbspl,
            int openEarModeCutoffFrequencyHz,
            bool openEarModeEnabled,
            bool adaptionEnabled,
            double directionalWeighting,
            int compensatingFilterCutoffFrequencyHz,
            int adaptionFilterTimeConstantms)
        {
            FftBins = fftBins;
            Calibration = calibration;
            decimal[] cva1ProcessingGain = new decimal[fftBins.NumberOfBins];
            CalInterpreter = new CalibrationInterpreterScheme1(calibration, cva1ProcessingGain, fftBins);
            OmniThresholddbspl = omniThresholddbspl;
            OpenEarModeCutoffFrequency = openEarModeCutoffFrequencyHz;
            this.OpenEarModeEnabled = openEarModeEnabled;
            this.AdaptionEnabled = adaptionEnabled;
            this.DirectionalWeighting = directionalWeighting;
            this.CompensatingFilterCutoffFrequencyHz = compensatingFilterCutoffFrequencyHz;
            this.AdaptionFilterTimeConstantms = adaptionFilterTimeConstantms;
        }

        private FftBins FftBins { get; set; }

        private PropertyGroup Calibration { get; set; }

        private CalibrationInterpreterScheme1 CalInterpreter { get; set; }

        private int OmniThresholddbspl { get; set; }

        private int OpenEarModeCutoffFrequency { get; set; }

        private bool OpenEarModeEnabled { get; set; }

        private bool AdaptionEnabled { get; set; }

        private double DirectionalWeighting { get; set; }

        private int CompensatingFilterCutoffFrequencyHz { get; set; }

        private int AdaptionFilterTimeConstantms { get; set; }

        public long GetOmniDirectionalGainWord()
        {
            PropertyItem omniDirectionalGain = Calibration[CalibrationIdsScheme1.CalibrationIdMicDelay.ToString()];

            // The first value stored under the mic-delay calibration id is divided by 1e7, then
            // scaled by 2^19 and the sample rate with no clipping or masking; e.g. a stored 500
            // gives 0.00005, at 16000 Hz that is 0.8, and 524288 × 0.8 rounds to 419430.
            double omniDirectionalGaindB =
                (double)omniDirectionalGain.AsNumericCollection().Values.First() / 1e7;

            return CommonMath.StandardRound(524288d * omniDirectionalGaindB * (double)FftBins.SampleRateHz);
        }

        public long GetCompensatingFilterFeedbackGainWord()
        {
            // Example: a 100 Hz cutoff at 20000 Hz gives 1 − 0.0314159 = 0.968584, and 524288 ×
            // 0.968584 rounds to 507817; the result is neither clipped nor masked.
            return CommonMath.StandardRound(524288d * (1d - 2 * Math.PI * CompensatingFilterCutoffFrequencyHz / (double)FftBins.SampleRateHz));
        }

        public long GetOmniThresholdWord()
        {
            // The band runs from the 500 Hz bin to the 5500 Hz bin with both ends included, hence
            // the + 1 in the count.
            int lowerBin500Hz = FftBins.GetBinForFrequency(500);
            int nBins500Hz5500Hz = FftBins.GetBinForFrequency(5500) - lowerBin500Hz + 1;

            // The band-averaged output calibration is added to the dB SPL threshold and the gain
            // calibration is subtracted. Dividing by 3.01 counts the sum in power doublings, then
            // the channel compensation is taken off and 4096 scales the result.
            decimal omniThreshold = 4096 * (((OmniThresholddbspl +
                CalInterpreter.GetAverageOutputCalForFftBins(lowerBin500Hz, nBins500Hz5500Hz) -
                CalInterpreter.GetAverageGainCalAndGainAdjustForFftBins(lowerBin500Hz, nBins500Hz5500Hz)) / 3.01m) -
                (decimal)WolverineCommonMethods.GetChannelCompensation(FftBins.NumberOfBins));

            long bitwiseClippedOmniThresholdWord = (long)CommonMath.ClipToLimits((long)CommonMath.StandardRound(omniThreshold, 0), -524288m, 524287m);

            // Masking with 1048575 keeps the low 20 bits, so a clipped -1 becomes 1048575 while
            // non-negative values pass unchanged.
            return bitwiseClippedOmniThresholdWord & 1048575L;
        }

        public long GetAdaptionFilterFeedbackGainWord()
        {
            // Example: 128 bins, 100 ms and 16000 Hz give 1 − 128 / 0.1 / 16000 = 0.92, and 524288
            // × 0.92 rounds to 482345 before clipping and masking.
            decimal value = 1 - (FftBins.NumberOfBins / ((decimal)AdaptionFilterTimeConstantms / 1000) / FftBins.SampleRateHz);
            long bitwiseClippedAdaptionFilterFeedbackGainWord = (long)CommonMath.ClipToLimits((int)CommonMath.StandardRound(524288m * value, 0), -524288m, 524287m);

            return bitwiseClippedAdaptionFilterFeedbackGainWord & 1048575L;
        }

        public long GetMicMatchGainWord()
        {
            PropertyItem micDynamicRangeCompression = Calibration[CalibrationIdsScheme1.CalibrationIdMicSensitivity.ToString()];

            double synchronizationGaindB =
                (double)micDynamicRangeCompression.AsNumericCollection().Values.First();

            // Example: a stored 60 gives 10^0.3 ≈ 1.99526, and 262144 × 1.99526 rounds to 523046;
            // a stored 0 gives exactly 262144.
            return (long)CommonMath.StandardRound((decimal)(262144d * Math.Pow(10, synchronizationGaindB / 200)), 0);
        }

        public long GetHighPassFilterCoefficientB1Word()
        {
            // With open-ear mode off, the three high-pass words are fixed at B1 = 0, B0 = 524287
            // and A1 = 0, and the cutoff is not used.
            if (!OpenEarModeEnabled)
            {
                return 0;
            }

            // B1_BITS = round(MULT_S20_N19*(Easy_Optimized_Exp_Result+1)*-0.5);
            return CommonMath.StandardRound(524288d * (GetDecayBetweenSamples() + 1) * -0.5) & 1048575;
        }

        public long GetHighPassFilterCoefficientB0Word()
        {
            if (!OpenEarModeEnabled)
            {
                return 524287;
            }

            // B0_BITS = round(MULT_S20_N19*(Easy_Optimized_Exp_Result+1)*0.5);
            return CommonMath.StandardRound(524288d * (GetDecayBetweenSamples() + 1) * 0.5);
        }

        public long GetHighPassFilterCoefficientA1Word()
        {
            if (!OpenEarModeEnabled)
            {
                return 0;
            }

            // A1_BITS = round(MULT_S20_N19*Easy_Optimized_Exp_Result);
            return CommonMath.StandardRound(524288d * GetDecayBetweenSamples());
        }

        public long GetAdaptionEnabledWord()
        {
            return AdaptionEnabled ? 1 : 0;
        }

        public long GetFixedPolarPatternWord()
        {
            // The weighting is scaled by 524287 rather than 524288; e.g. 0.25 gives 131071.75,
            // which rounds to 131072. The next line clips negatives to 0 and anything above 524287
            // down to it.
            long bitwiseClippedFixedPolarPatternWord = CommonMath.StandardRound(DirectionalWeighting * 524287d);

            return (long)CommonMath.ClipToLimits(bitwiseClippedFixedPolarPatternWord, decimal.Zero, 524287m);
        }

        /// <summary>
        /// Example: a 100 Hz cutoff at 16000 Hz gives exp(−0.0392699) ≈ 0.961491, so A1 = 504098,
        /// B0 = 262144 × 1.961491 → 514193, and B1 = −514193 masked to 534383.
        /// </summary>
        private double GetDecayBetweenSamples()
        {
            return Math.Exp(-2 * Math.PI * (OpenEarModeCutoffFrequency / (double)FftBins.SampleRateHz));
        }
    }
}
