namespace TorreVik.Eulear.EulearApi.Ezairo.DDM
{
    using System;
    using System.Collections.Generic;
    using Utilities;

    /// <summary>
    /// Calculator for Ezairo DDM gen 2.
    /// </summary>
    internal class EzairoDdm2Calculator : EzairoDdmCalculatorCommon
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoDdm2Calculator"/> class.
        /// </summary>
        /// <param name="fftBins">The FFT bins.</param>
        /// <param name="ddmEnabled">true if enabled, false if not.</param>
        /// <param name="omniThreshold">The omni threshold in dBSPL.</param>
        /// <param name="openEarModeEnabled">true if open ear mode enabled, false if not.</param>
        /// <param name="openEarModeCutoffFrequencyHz">The open ear mode cutoff frequency in Hz.</param>
        /// <param name="ddmMode">The DDM mode.</param>
        /// <param name="fdmPolarPattern">The FDM polar pattern to use, if the DDM mode is not adaptive.</param>
        /// <param name="compensatingFilterCutoffFrequencyHz">The compensating filter cutoff frequency in Hz.</param>
        /// <param name="adaptionFilterTimeConstantMilliseconds">The adaption filter time constant in milliseconds.</param>
        /// <param name="omniThresholdAppliesToFdm">A value indicating whether the omni threshold applies to FDM.</param>
        /// <param name="micSwitchInWindEnabled">A value indicating whether the mic switch is in wind enabled.</param>
        /// <param name="micDelayMicroSeconds">The mic delay in microseconds.</param>
        /// <param name="micSensitivity">The mic sensitivity.</param>
        /// <param name="averageInputCal">The average input cal.</param>
        public EzairoDdm2Calculator(
            FftBins fftBins,
            bool ddmEnabled,
            decimal omniThreshold,
            bool openEarModeEnabled,
            decimal openEarModeCutoffFrequencyHz,
            DdmMode ddmMode,
            FdmPolarPattern fdmPolarPattern,
            decimal compensatingFilterCutoffFrequencyHz,
            decimal adaptionFilterTimeConstantMilliseconds,
            bool omniThresholdAppliesToFdm,
            bool micSwitchInWindEnabled,
            decimal micDelayMicroSeconds,
            decimal micSensitivity,
            decimal averageInputCal)
            : base(
                  fftBins,
                  ddmEnabled,
                  omniThreshold,
                  openEarModeEnabled,
                  openEarModeCutoffFrequencyHz,
                  ddmMode,
                  fdmPolarPattern,
                  compensatingFilterCutoffFrequencyHz,
                  adaptionFilterTimeConstantMilliseconds,
                  omniThresholdAppliesToFdm,
                  micDelayMicroSeconds,
                  micSensitivity,
                  averageInputCal)
        {
            this.MicSwitchInWindEnabled = micSwitchInWindEnabled;
        }

        /// <summary>
        /// Gets a value indicating whether [mic switch in wind enabled].
        /// </summary>
        private bool MicSwitchInWindEnabled { get; set; }

        /// <summary>
        /// Gets the DDM 2 submit data.
        /// </summary>
        /// <returns>The DDM 2 submit data.</returns>
        public SubmitCommandData GetDdm2SubmitData()
        {
            // The enable word is always first. When DDM is disabled the command carries only this
            // word, so the word count depends on DdmEnabled.
            var data = new List<long> { this.GetEnabledWord() };

            if (this.DdmEnabled)
            {
                data.AddRange(
                    new[]
                {
                    this.GetHighPassFilterEnabledWord(),
                    this.GetFixedDirectionalMicPatternWord(),
                    this.GetMicAdationEnabledWord(),
                    this.GetMicSpacingWord(),
                    this.GetMicMatchWord(),
                });

                // The 48-bit omni threshold takes two words, so the later words shift by one
                // compared with a single-word layout.
                data.AddRange(this.GetOmniThresholdWordsDdm2());

                data.AddRange(
                    new[]
                {
                    this.GetAdaptionRateWord(),
                    this.GetIntegratorCoefficientWord(),
                    this.GetFilterCoefficientB1Word(),
                    this.GetFilterCoefficientA1Word(),
                    this.GetFilterCoefficientB0Word(),
                    this.GetMicSwitchInWindEnabledWord(),
                });
            }

            return new SubmitCommandData(DdmSubmitCommandId, data);
        }

        /// <summary>
        /// Gets the omni threshold words for DDM 2.
        /// </summary>
        /// <returns>The omni threshold words for DDM 2.</returns>
        private IEnumerable<long> GetOmniThresholdWordsDdm2()
        {
            long omniThresholdOut = 0;
            // When neither condition holds, the threshold is sent as zero.
            if (this.OmniThresholdAppliesToFdm || this.DdmModeValue == DdmMode.AdaptiveDirectionalMic)
            {
                var numeratorConst = Math.Pow(2, 47);
                // Each 3.01 dB adds one to the base-2 exponent. Example: with 128 bins, threshold
                // plus average cal of 60.2 gives exponent log2(64) + 20 = 26, so val = 2^47 * 2^26
                // = 2^73, which clips to the upper limit.
                var exponent = Math.Log(this.FftBins.NumberOfBins / 2d, 2) + (double)((this.OmniThreshold + this.AverageInputCal) / 3.01M);
                var val = numeratorConst * Math.Pow(2, exponent);
                // The result is rounded and then clipped to 0..2^47-1 (140737488355327), so it
                // always fits in two 24-bit words.
                omniThresholdOut = (long)CommonMath.ClipToLimits(CommonMath.StandardRound((decimal)val, 0), decimal.Zero, new decimal(140737488355327));
            }

            // High 24 bits first, then low 24 bits. Example: 0x123456789ABC becomes 0x123456 and
            // 0x789ABC.
            return new long[] { (omniThresholdOut >> 24) & 0xFFFFFF, omniThresholdOut & 0xFFFFFF };
        }

        /// <summary>
        /// Gets the mic switch in wind enabled word.
        /// </summary>
        /// <returns>1 if enabled, 0 if not.</returns>
        private long GetMicSwitchInWindEnabledWord()
        {
            return this.MicSwitchInWindEnabled ? 1 : 0;
        }
    }
}
