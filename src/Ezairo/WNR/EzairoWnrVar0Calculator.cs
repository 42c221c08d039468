/*
 * Converts WNR variant 0 settings and per-band calibration into device command words.
 * GetWnrSubCommands always emits a 7-word config command. It adds knee points and, in single-mic
 * mode, detection thresholds, but only when WNR is enabled. Level values are scaled by 65536/3.01
 * or 4096/3.01, rounded, clipped to the signed 24-bit range and masked to 24 bits.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utilities;
    using static TorreVik.Eulear.Utilities.CommonMath;

    internal class EzairoWnrVar0Calculator
    {
        public EzairoWnrVar0Calculator(FftBins fftBins, int[] inputCal, decimal rearInputCal, int[] gainAdjust, bool wnrEnabled, bool dualMicEnabled, int dualMicDetectionThreshold, int suppressionTimeConstantms, int numLowFrequencySuppressionBins, decimal lowFrequencyCompressionRatio, decimal highFrequencyCompressionRatio, int[] singleMicDetectionThresholds, int[] kneePoints)
        {
            FftBins = fftBins;
            InputCal = inputCal;
            RearInputCal = rearInputCal;
            GainAdjust = gainAdjust;
            WnrEnabled = wnrEnabled;
            DualMicEnabled = dualMicEnabled;
            DualMicDetectionThreshold = dualMicDetectionThreshold;
            SuppressionTimeConstantms = suppressionTimeConstantms;
            NumLowFrequencySuppressionBins = numLowFrequencySuppressionBins;
            LowFrequencyCompressionRatio = lowFrequencyCompressionRatio;
            HighFrequencyCompressionRatio = highFrequencyCompressionRatio;
            SingleMicDetectionThresholds = singleMicDetectionThresholds;
            KneePoints = kneePoints;
        }

        protected FftBins FftBins { get; set; }

        protected int[] InputCal { get; set; }

        protected decimal RearInputCal { get; set; }

        protected int[] GainAdjust { get; set; }

        protected bool WnrEnabled { get; set; }

        protected bool DualMicEnabled { get; set; }

        protected int DualMicDetectionThreshold { get; set; }

        protected int SuppressionTimeConstantms { get; set; }

        protected int NumLowFrequencySuppressionBins { get; set; }

        protected decimal LowFrequencyCompressionRatio { get; set; }

        protected decimal HighFrequencyCompressionRatio { get; set; }

        protected int[] SingleMicDetectionThresholds { get; set; }

        protected int[] KneePoints { get; set; }

        /// <summary>
        /// The config command comes first; thresholds are sent only when dual mic is off.
        /// </summary>
        public IEnumerable<WnrSubCommand> GetWnrSubCommands()
        {
            var commands = new List<WnrSubCommand>()
            {
                GetConfigSubCommand(),
            };

            if (WnrEnabled)
            {
                commands.Add(GetKneePointsSubCommand());

                if (!DualMicEnabled)
                {
                    commands.Add(GetSingleMicDetectionThresholdSubCommand());
                }
            }

            return commands;
        }

        /// <summary>
        /// The word order here is the order the device command expects.
        /// </summary>
        private WnrSubCommand GetConfigSubCommand()
        {
            var data = new long[]
            {
                    GetConfigWord0Enabled(),
                    GetConfigWord1DualMicDetectionThreshold(),
                    GetConfigWord2DualMicDetectionMicMatchOrChiSquaredThreshold(),
                    GetConfigWord3NumLowFrequencySuppressionBins(),
                    GetConfigWord4SuppressionTimeConstant(),
                    GetConfigWord5LowFrequencyCompressionRatio(),
                    GetConfigWord6HighFrequencyCompressionRation()
            };

            return new WnrSubCommand(0x8001C2, data);
        }

        private WnrSubCommand GetKneePointsSubCommand()
        {
            var data = new List<long>();
            var fftGain = EzairoCommonMethods.GetFftGainFor(FftBins.NumberOfBins);
            for (var i = 0; i < KneePoints.Length; i++)
            {
                // For example, if the knee point plus calibration terms sum to 10, 655360/3.01 =
                // 217727.57 rounds to 217728 (0x035280). A sum of -1 gives -21773, masked to
                // 0xFFAAF3. InputCal and GainAdjust need at least KneePoints.Length entries, or
                // indexing throws.
                var value = ((int)ClipToLimits(StandardRound(65536m * (KneePoints[i] + InputCal[i] - GainAdjust[i] + fftGain) / 3.01m, 0), -8388608m, 8388607m) & 0x00FFFFFF);
                data.Add(value);
            }

            return new WnrSubCommand(0x8011C2, data);
        }

        private WnrSubCommand GetSingleMicDetectionThresholdSubCommand()
        {
            var data = new List<long>();
            var fftGain = EzairoCommonMethods.GetFftGainFor(FftBins.NumberOfBins);
            // Uses the same scaling as the knee points, with the loop bounded by the threshold
            // array length.
            for (var i = 0; i < SingleMicDetectionThresholds.Length; i++)
            {
                var value = ((int)ClipToLimits(StandardRound(65536m * (SingleMicDetectionThresholds[i] + InputCal[i] - GainAdjust[i] + fftGain) / 3.01m, 0), -8388608m, 8388607m) & 0x00FFFFFF);
                data.Add(value);
            }

            return new WnrSubCommand(0x8021C2, data);
        }

        private long GetConfigWord0Enabled()
        {
            // Bit 0 holds enabled and bit 1 holds dual mic; when WNR is disabled the word is 0
            // whatever the dual-mic flag is.
            int valueEnabled = WnrEnabled ? 0x1 : 0x0;
            int valueDualMicEnabled = DualMicEnabled ? 0x1 << 1 : 0x0;

            return WnrEnabled ? valueEnabled | valueDualMicEnabled : 0;
        }

        private long GetConfigWord1DualMicDetectionThreshold()
        {
            // Average throws on an empty InputCal. For example, threshold 3 with average 0 gives
            // 12288/3.01 = 4082.39, rounded to 4082.
            var averageInputCals = InputCal.Average();
            return (Int32)ClipToLimits(StandardRound(4096 * (DualMicDetectionThreshold + averageInputCals) / 3.01), -8388608, 8388607) & 0x00FFFFFF;
        }

        /// <summary>
        /// Virtual so a subclass can change word 2. A RearInputCal of 0 dB gives 8388608
        /// (0x800000), and values just above 6 dB clip at 16777215.
        /// </summary>
        protected virtual long GetConfigWord2DualMicDetectionMicMatchOrChiSquaredThreshold()
        {
            return (int)ClipToLimits(StandardRound(8388608 * Math.Pow(10, (double)RearInputCal / 20.0)), 0, 16777215);
        }

        private long GetConfigWord3NumLowFrequencySuppressionBins()
        {
            return NumLowFrequencySuppressionBins;
        }

        private long GetConfigWord4SuppressionTimeConstant()
        {
            var bins = FftBins.NumberOfBins;
            var sampleRate = (double)FftBins.SampleRateHz;
            var suppressionTimeConstantSeconds = SuppressionTimeConstantms / 1000.0;
            // For example, 64 bins at 16000 Hz with 100 ms gives 544318.94*64/16000/0.1 =
            // 21772.76, rounded to 21773. A 0 ms time constant divides by zero in double
            // arithmetic.
            return StandardRound(65536 * 25 / 3.01 * bins / sampleRate / suppressionTimeConstantSeconds);
        }

        private long GetConfigWord5LowFrequencyCompressionRatio()
        {
            // For example, ratio 2 gives 4194304*0.5 = 2097152 and ratio 1 gives 0; a ratio of 0
            // throws DivideByZeroException in decimal division.
            return (long)StandardRound(4194304m * (1m - 1 / LowFrequencyCompressionRatio), 0);
        }

        private long GetConfigWord6HighFrequencyCompressionRation()
        {
            return (long)StandardRound(4194304m * (1m - 1 / HighFrequencyCompressionRatio), 0);
        }

        /// <summary>
        /// Pairs a command id with its data words so the caller can send each sub-command in the
        /// order the list gives.
        /// </summary>
        public class WnrSubCommand
        {
            public WnrSubCommand(int commandId, IEnumerable<long> data)
            {
                CommandId = commandId;
                Data = data;
            }

            public int CommandId { get; set; }

            public IEnumerable<long> Data { get; set; }
        }
    }
}
