/*
 * Converts wind-noise-reduction settings and calibration data into the device words for WNR. The
 * constructor stores the settings, copies the threshold and kneepoint sequences into arrays, and
 * builds a calibration interpreter from the calibration group, gain adjusts and FFT bins. Each
 * Get*Word method works on its own from that stored state. Signed level words are scaled by
 * 4096/3.01, rounded, clipped to the signed 20-bit range and then masked to 20 bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.WNR
{
    internal class WolverineWnrCalculator
    {
        public WolverineWnrCalculator(FftBins fftBins, PropertyGroup calibration, IEnumerable<decimal> gainAdjusts, bool wnrEnabled,
                                      bool dualMicEnabled, int dualMicDetectionThreshold, int suppressionTimeConstantms,
                                      int numLowFrequencySuppressionBins,
                                      decimal lowFrequencyCompressionRatio, decimal highFrequencyCompressionRatio, IEnumerable<int> singleMicDetectionThresholds,
                                      IEnumerable<int> kneePoints)
        {
            FftBins = fftBins;
            Calibration = calibration;
            WnrEnabled = wnrEnabled;
            DualMicEnabled = dualMicEnabled;
            DualMicDetectionThreshold = dualMicDetectionThreshold;
            SuppressionTimeConstantms = suppressionTimeConstantms;
            NumLowFrequencySuppressionBins = numLowFrequencySuppressionBins;
            LowFrequencyCompressionRatio = lowFrequencyCompressionRatio;
            HighFrequencyCompressionRatio = highFrequencyCompressionRatio;
            // ToArray takes a snapshot, so later changes to the caller's sequences don't affect
            // the words and repeated enumeration stays stable.
            SingleMicDetectionThresholds = singleMicDetectionThresholds.ToArray();
            KneePoints = kneePoints.ToArray();
            CalibrationInterpreter = new CalibrationInterpreterScheme1(calibration, gainAdjusts, fftBins);
        }

        private FftBins FftBins {get;set;}
        private PropertyGroup Calibration { get; set; }
        private CalibrationInterpreterScheme1 CalibrationInterpreter { get; set; }
        private bool WnrEnabled { get; set; }
        private bool DualMicEnabled { get; set; }
        private int DualMicDetectionThreshold { get; set; }
        private int SuppressionTimeConstantms { get; set; }
        private int NumLowFrequencySuppressionBins { get; set; }
        private decimal LowFrequencyCompressionRatio { get; set; }
        private decimal HighFrequencyCompressionRatio { get; set; }
        private IEnumerable<int> SingleMicDetectionThresholds { get; set; }
        private IEnumerable<int> KneePoints { get; set; }

        public IEnumerable<long> GetSuppressionKneepointWords()
        {
            // The indexed Select overload passes each value's position as the bin index into the
            // calibration point lists, so there can't be more kneepoints than calibration points.
            return KneePoints.Select(CalculateKneepointOrSingleMicThresholdWordForBin);
        }

        public IEnumerable<long> GetSingleMicThresholdWords()
        {
            return SingleMicDetectionThresholds.Select(CalculateKneepointOrSingleMicThresholdWordForBin);
        }
            
        public long GetEnabledWord()
        {
            // When disabled, the word is 0 whatever the dual-mic flag is; when enabled it is 1, or
            // 3 with dual mic on.
            if (!WnrEnabled)
                return 0;
            var dualMicEnabled = DualMicEnabled ? 1 : 0;
            return (dualMicEnabled << 1) | 1;
        }

        public long GetDualMicDetectionThresholdWord()
        {
            // Averages input calibration over the bins from 500 Hz to 5500 Hz inclusive, which is
            // why one is added to the bin difference.
            var startBin = FftBins.GetBinForFrequency(500.0m);
            var endBin = FftBins.GetBinForFrequency(5500.0m);
            var numBins = endBin - startBin + 1;
            var averageInputCal = CalibrationInterpreter.GetAverageInputCalWithoutGainAdjustForFftBins(startBin, numBins);
            var chanCompensation = WolverineCommonMethods.GetChannelCompensation(FftBins.NumberOfBins);
            var threshold = (DualMicDetectionThreshold + averageInputCal) / 3.01m - chanCompensation;
            // Example: with threshold 75, average cal 0 and compensation 0, 75 / 3.01 ≈ 24.917,
            // and times 4096 rounds to 102060.
            var thresholdWord = CommonMath.StandardRound(4096 * threshold);
            var clippedThresholdWord = CommonMath.ClipToLimits(thresholdWord, -524288, 524287);
            // The mask keeps two's complement in 20 bits, so -1 becomes 0xFFFFF.
            return ((long)clippedThresholdWord) & 0x0fffff;
        }

        public long GetMicMatchWord()
        {
            // Uses only the first mic-sensitivity calibration value. 262144 (2^18) corresponds to
            // a cal of 0, and at about 120.4 or above the word saturates at 1048575 (2^20 - 1).
            var micSensitivityCal = (double)Calibration[CalibrationIdsScheme1.CalibrationIdMicSensitivity.ToString()].AsNumericCollection().Values.First();
            var matchBuffer = 262144 * Math.Pow(10.0, micSensitivityCal / 200.0);
            var roundedMatchBuffer = CommonMath.StandardRound((decimal)matchBuffer, 0);
            var clippedMatchBuffer = CommonMath.ClipToLimits(roundedMatchBuffer, 0.0m, 1048575.0m);
            return (long)clippedMatchBuffer;
        }

        public long GetNumLowFrequencySuppressionBinsWord()
        {
            return NumLowFrequencySuppressionBins;
        }

        public long GetSuppressionTimeConstantWord()
        {
            var numFftBins = FftBins.NumberOfBins;
            var sampleRateHz = FftBins.SampleRateHz;
            
            // Example: 128 bins at 16000 Hz with 200 ms gives 34019.93 * 128000 / 3200000 ≈
            // 1360.8, rounded to 1361. A zero sample rate or time constant makes the decimal
            // division throw DivideByZeroException.
            var roundedWord = CommonMath.StandardRound(34019.933554817275747508305650m * numFftBins * 1000.0m / (sampleRateHz * SuppressionTimeConstantms), 0);
            int clippedWord = (int)CommonMath.ClipToLimits(roundedWord, 0, 1048575);
            return clippedWord;
        }

        public long GetLowFrequencyCompressionRatioWord()
        {
            return CalculateCompressionRatioWord(LowFrequencyCompressionRatio);
        }

        public long GetHighFrequencyCompressionRatioWord()
        {
            return CalculateCompressionRatioWord(HighFrequencyCompressionRatio);
        }

        private static long CalculateCompressionRatioWord(decimal compressionRatio)
        {
            // 2^18 * (1 - 1/ratio): ratio 2 gives 131072 and ratio 1 gives 0. Ratio 0 throws, and
            // no clip or mask is applied here, unlike the level words.
            decimal wordBeforeRounding = 262144 * (decimal.One - (decimal.One / compressionRatio));
            var roundedWord = CommonMath.StandardRound(wordBeforeRounding, 0);
            return (long)roundedWord;
        }

        private long CalculateKneepointOrSingleMicThresholdWordForBin(int value, int binIndex)
        {
            // The per-bin level is the setting plus output calibration, minus gain calibration and
            // gain adjust at the same bin.
            var gainAdjustAndCalValue = value + CalibrationInterpreter.TotalOutputCalPoints[binIndex].Y -
                                        CalibrationInterpreter.TotalGainCalPoints[binIndex].Y -
                                        CalibrationInterpreter.GainAdjustPoints[binIndex].Y;
            var thresholdWord = CommonMath.StandardRound(4096 * gainAdjustAndCalValue / 3.01m);
            var clippedThresholdWord = CommonMath.ClipToLimits(thresholdWord, -524288, 524287);
            var wolverineFormattedThresholdWord = ((int)clippedThresholdWord) & 0xFFFFF;
            return (long)wolverineFormattedThresholdWord;
        }
    }
}
