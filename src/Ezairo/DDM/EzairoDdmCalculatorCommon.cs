/*
 * Holds the DDM settings shared by the calculators and turns them into fixed-point device words.
 * The constructor stores every setting in protected properties. Each protected Get...Word method
 * turns one or more settings, with the FFT bin count and sample rate, into an integer. Most do
 * this by scaling by 2^22 or 2^23, rounding with CommonMath.StandardRound and clipping with
 * CommonMath.ClipToLimits. Validate checks four settings against fixed ranges, and the submit
 * action calls it before reading the words. SubmitCommandData pairs a command id with the word
 * sequence to write.
 */
using System;

using System.Collections.Generic;



using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.DDM
{
    internal class EzairoDdmCalculatorCommon
    {
        protected const int DdmSubmitCommandId = 0x800022;

        public EzairoDdmCalculatorCommon(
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
            decimal micDelayMicroSeconds,
            decimal micSensitivity,
            decimal averageInputCal)
        {
            FftBins = fftBins;
            DdmEnabled = ddmEnabled;
            OmniThreshold = omniThreshold;
            OpenEarModeEnabled = openEarModeEnabled;
            OpenEarModeCutoffFrequencyHz = openEarModeCutoffFrequencyHz;
            DdmModeValue = ddmMode;
            FdmPolarPatternValue = fdmPolarPattern;
            CompensatingFilterCutoffFrequencyHz = compensatingFilterCutoffFrequencyHz;
            AdaptionFilterTimeConstantMilliseconds = adaptionFilterTimeConstantMilliseconds;
            OmniThresholdAppliesToFdm = omniThresholdAppliesToFdm;
            MicDelayMicroSeconds = micDelayMicroSeconds;
            MicSensitivity = micSensitivity;
            AverageInputCal = averageInputCal;
        }

        protected FftBins FftBins { get; set; }

        protected bool DdmEnabled { get; set; }

        protected decimal OmniThreshold { get; set; }

        protected bool OpenEarModeEnabled { get; set; }

        protected decimal OpenEarModeCutoffFrequencyHz { get; set; }

        protected DdmMode DdmModeValue { get; set; }

        protected FdmPolarPattern FdmPolarPatternValue { get; set; }

        protected decimal CompensatingFilterCutoffFrequencyHz { get; set; }

        protected decimal AdaptionFilterTimeConstantMilliseconds { get; set; }

        protected bool OmniThresholdAppliesToFdm { get; set; }

        protected decimal MicDelayMicroSeconds { get; set; }

        protected decimal MicSensitivity { get; set; }

        protected decimal AverageInputCal { get; set; }

        /// <summary>
        /// Pairs the command id with the data words; its setters are private, and the sequence is
        /// stored by reference as given.
        /// </summary>
        public class SubmitCommandData
        {
            public SubmitCommandData(int commandId, IEnumerable<long> data)
            {
                CommandId = commandId;
                Data = data;
            }

            public int CommandId { get; private set; }

            public IEnumerable<long> Data { get; private set; }
        }

        /// <summary>
        /// Both flag words are 1 when the flag is set and 0 otherwise.
        /// </summary>
        protected long GetEnabledWord()
        {
            return DdmEnabled ? 1 : 0;
        }

        protected long GetHighPassFilterEnabledWord()
        {
            return OpenEarModeEnabled ? 1 : 0;
        }

        public enum FdmPolarPattern
        {
            Bidirectional = 0,
            HyperCardioid = 1,
            SuperCardioid = 2,
            Cardioid = 3,
            OmniDirectional = 4,
        }

        /// <summary>
        /// Each named pattern maps to a fixed word; OmniDirectional and any value outside the enum
        /// share the default 0x7fffff.
        /// </summary>
        protected long GetFixedDirectionalMicPatternWord()
        {
            switch (FdmPolarPatternValue)
            {
                case FdmPolarPattern.Bidirectional:
                    return 0x000000;

                case FdmPolarPattern.HyperCardioid:
                    return 0x200000;

                case FdmPolarPattern.SuperCardioid:
                    return 0x300000;

                case FdmPolarPattern.Cardioid:
                    return 0x400000;

                case FdmPolarPattern.OmniDirectional:
                default:
                    return 0x7fffff;
            }
        }

        public enum DdmMode
        {
            FixedDirectionalMic = 0,
            AdaptiveDirectionalMic = 1,
        }

        /// <summary>
        /// Returns the DdmMode value itself: 0 for fixed and 1 for adaptive.
        /// </summary>
        protected long GetMicAdationEnabledWord()
        {
            return (int)DdmModeValue;
        }

        /// <summary>
        /// Converts the mic delay into samples, scales by 2^22 and clips to 0–8388607. For example,
        /// 20 µs at 16000 Hz is 0.32 samples, giving 1342177; a negative delay clips to 0.
        /// </summary>
        protected long GetMicSpacingWord()
        {
            decimal sampleRate = FftBins.SampleRateHz;
            decimal delay_s = MicDelayMicroSeconds / 1000000;
            long output = (long)CommonMath.ClipToLimits(CommonMath.StandardRound(4194304.0m * sampleRate * delay_s, 0), 0m, 8388607m);

            return output;
        }

        /// <summary>
        /// Turns the dB sensitivity into a linear ratio scaled by 2^22 and clipped to
        /// 2097152–8388607. For example, 0 dB gives 4194304, about −6.02 dB reaches the 2097152
        /// floor, and about +6.02 dB gives 8388608, which clips to 8388607.
        /// </summary>
        protected long GetMicMatchWord()
        {
            long output = (long)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(4194304 * Math.Pow(10, (double)MicSensitivity / 20)), 2097152m, 8388607m);

            return output;
        }

        /// <summary>
        /// Computes 2^23 × (1 − bins / (T × fs)); for example, 64 bins, 100 ms and 16000 Hz give
        /// 0.96 × 8388608 ≈ 8053064. Short time constants make the bracket negative, and the result
        /// clips to 0. A zero time constant would divide by zero, which Validate's range excludes
        /// when it runs first.
        /// </summary>
        protected long GetAdaptionRateWord()
        {
            int numberOfBins = FftBins.NumberOfBins;
            decimal filterConstantSeconds = AdaptionFilterTimeConstantMilliseconds / 1000;
            decimal sampleRate = FftBins.SampleRateHz;
            long output = (long)CommonMath.ClipToLimits(CommonMath.StandardRound(8388608 * (1 - (decimal)numberOfBins / filterConstantSeconds / sampleRate), 0), 0m, 8388607m);

            return output;
        }

        /// <summary>
        /// Computes 2^23 × (1 − 2π·fc/fs) in double precision; for example, 100 Hz at 16000 Hz
        /// gives about 8059188.
        /// </summary>
        protected long GetIntegratorCoefficientWord()
        {
            double f3DbCutoff_Hz = (double)CompensatingFilterCutoffFrequencyHz;
            double sampleRate_Hz = (double)FftBins.SampleRateHz;
            long output = (long)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(8388608 * (1 - 2 * Math.PI * f3DbCutoff_Hz / sampleRate_Hz)), 0m, 8388607m);

            return output;
        }

        /// <summary>
        /// B0 and B1 are ±0.5 × (Fx + 1) scaled by 2^23, clipped to the signed 24-bit range and
        /// masked to 24 bits, so negative values come out in two's complement. For example, 1000 Hz
        /// at 16000 Hz gives Fx ≈ 0.675, B0 ≈ 7026297 and B1 ≈ 16777216 − 7026297 = 9750919.
        /// </summary>
        protected long GetFilterCoefficientB0Word()
        {
            double fX = GetFilterCoefficientFx();
            long output = (long)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(0.5 * (fX + 1) * 8388608), -8388608m, 8388607m) & 0xffffff;

            return output;
        }

        /// <summary>
        /// A1 is Fx scaled by 2^23 with the same clip and mask; Fx lies between 0 and 1 for
        /// positive inputs, so Fx ≈ 0.675 gives about 5663988.
        /// </summary>
        protected long GetFilterCoefficientA1Word()
        {
            long output = (long)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(GetFilterCoefficientFx() * 8388608), -8388608m, 8388607m) & 0xffffff;

            return output;
        }

        protected long GetFilterCoefficientB1Word()
        {
            double fx = GetFilterCoefficientFx();
            long output = (long)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(-0.5 * (fx + 1) * 8388608), -8388608m, 8388607m) & 0xffffff;

            return output;
        }

        /// <summary>
        /// Only these four settings are range-checked; mic delay and sensitivity are bounded only
        /// by the clipping in their word methods.
        /// </summary>
        public void Validate()
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("OmniThreshold", "dBSPL", OmniThreshold, 40, 100);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("OpenEarModeCutoffFrequency", "Hz", OpenEarModeCutoffFrequencyHz, 500, 2500);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("CompensatingFilterCutoffFrequency", "Hz", CompensatingFilterCutoffFrequencyHz, 100, 200);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("AdaptionFilterTimeConstant", "ms", AdaptionFilterTimeConstantMilliseconds, 1, 1000);
        }

        /// <summary>
        /// Fx = e^(−2π·fc/fs) for the open-ear cutoff; it is recomputed on each call and shared by
        /// the three filter coefficient words.
        /// </summary>
        protected double GetFilterCoefficientFx()
        {
            return Math.Exp(-2 * Math.PI * (double)OpenEarModeCutoffFrequencyHz / (double)FftBins.SampleRateHz);
        }
    }
}
