/*
 * Turns the MCE settings and calibration into device words: an offset word and an onset word built
 * from a shared gain step, an expansion ratio word, and one expansion threshold word per shape
 * adjust. The constructor stores the settings. It also wraps the calibration and gain adjusts in a
 * CalibrationInterpreterScheme1 over the same FFT bins, which the threshold words query for
 * per-bin averages. Every word is rounded and clipped to a 20-bit range, and negative words are
 * masked to their low 20 bits in two's complement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.MCE
{
    internal class WolverineMceCalculator
    {
        public WolverineMceCalculator(FftBins fftBins,
            PropertyGroup calibration,
            IEnumerable<decimal> gainAdjusts,
            int expansionThreshold,
            decimal expansionRatio,
            int onsetTimeConstantMilliseconds,
            int offsetTimeConstantMilliseconds,
            IEnumerable<decimal> expansionThresholdShapeAdjusts)
        {
            FftBins = fftBins;
            ExpansionThreshold = expansionThreshold;
            ExpansionRatio = expansionRatio;
            OnsetTimeConstantMilliseconds = onsetTimeConstantMilliseconds;
            OffsetTimeConstantMilliseconds = offsetTimeConstantMilliseconds;
            ExpansionThresholdShapeAdjusts = expansionThresholdShapeAdjusts;

            CalibrationInterpreter = new CalibrationInterpreterScheme1(calibration, gainAdjusts, fftBins);
        }

        private FftBins FftBins { get; set; }
        private int ExpansionThreshold { get; set; }
        private decimal ExpansionRatio { get; set; }
        private int OnsetTimeConstantMilliseconds { get; set; }
        private int OffsetTimeConstantMilliseconds { get; set; }
        private IEnumerable<decimal> ExpansionThresholdShapeAdjusts { get; set; }
        private CalibrationInterpreterScheme1 CalibrationInterpreter { get; set; }

        public long GetOffsetWord()
        {
            // A ratio of 0.7 gives a positive step, while a ratio of 1 gives a negative one, which
            // the clip below turns into 0.
            decimal gainStep = CalculateGainStep(OffsetTimeConstantMilliseconds);
            // Dividing by 3.01 and multiplying by 4096 is the same as multiplying by 1360.797...,
            // the factor the threshold words use.
            decimal roundedFixedPointGainStep =
                CommonMath.StandardRound(gainStep / new decimal(301, 0, 0, false, 2) * 4096, 0);
            decimal decidedOffsetWord =
                CommonMath.ClipToLimits(roundedFixedPointGainStep, decimal.Zero, 524287M);
            return (int) decidedOffsetWord;
        }

        public long GetOnsetWord()
        {
            decimal gainStep = CalculateGainStep(OnsetTimeConstantMilliseconds);
            // The step is negated, so a ratio below 1 gives a negative word. The clip keeps it
            // between -524288 and -1, and the mask stores it as 20-bit two's complement, e.g. -1
            // becomes 0xFFFFF.
            decimal roundedFixedPointGainStep =
                CommonMath.StandardRound((gainStep * decimal.MinusOne) / new decimal(301, 0, 0, false, 2) * 4096, 0);
            decimal decidedOnsetWord =
                CommonMath.ClipToLimits(roundedFixedPointGainStep, -524288M, decimal.MinusOne);
            return (int) decidedOnsetWord & 0xFFFFF;
        }

        public long GetExpansionRatioWord()
        {
            // Example: ratio 0.7 gives (1/0.7 - 1) * 0.25 * 524287 = 56173.6, rounded to 56174.
            // Ratios of 1 or above give 0 or less and clip to 0, and a ratio of 0 throws
            // DivideByZeroException.
            decimal fixedPointExpansionRatio =
                CommonMath.StandardRound((decimal.One / ExpansionRatio - decimal.One) * new decimal(25, 0, 0, false, 2) *
                                         524287M, 0);
            decimal decidedExpansionRatioWord =
                CommonMath.ClipToLimits(fixedPointExpansionRatio, decimal.Zero, 524287M);
            return (long) decidedExpansionRatioWord;
        }

        public IEnumerable<long> GetExpansionThresholdWords()
        {
            int numBins = FftBins.NumberOfBins;
            // Each shape adjust is offset by the threshold minus 10*log10(numBins). For 64 bins
            // that is about 18.06 below ExpansionThreshold.
            decimal[] expansionThresholdShapeAdjusts = ExpansionThresholdShapeAdjusts
                .Select(x => ExpansionThreshold - (decimal) (10 * Math.Log10(numBins)) + x).ToArray();

            var expansionThresholdWords = new List<long>();
            // The first numBins/8 words each use the calibration for one bin, so the shape adjusts
            // must number at least numBins/8.
            for (int binIndex = 0; binIndex < numBins / 8; binIndex++)
            {
                decimal larGainAdjust = CalibrationInterpreter.GetAverageInputCalAndGainAdjustForFftBins(binIndex, 1);

                decimal fixedPointExpansionThreshold
                    = 1360.7973421926910299003322259M * (expansionThresholdShapeAdjusts[binIndex] + larGainAdjust);

                expansionThresholdWords.Add(RoundAndClipTo20BitSignedNumber(fixedPointExpansionThreshold));
            }

            for (int binIndex = numBins / 8; binIndex < expansionThresholdShapeAdjusts.Length; binIndex++)
            {
                // Later words cover groups of bins. With 64 bins, index 8 starts at bin 8 and
                // index 9 at bin 16, each spanning 8 bins, while the last entry spans numBins/4.
                int firstBinOfBin = (binIndex + 1 - numBins / 8) * numBins / 8;
                int numBinsAfterFirstBinOfBin = binIndex == expansionThresholdShapeAdjusts.Length - 1 ? numBins / 4 : numBins / 8;
                decimal larGainAdjust = CalibrationInterpreter.GetAverageInputCalAndGainAdjustForFftBins(firstBinOfBin,
                    numBinsAfterFirstBinOfBin);

                decimal fixedPointExpansionThreshold
                    = 1360.7973421926910299003322259M * (expansionThresholdShapeAdjusts[binIndex] + larGainAdjust);

                expansionThresholdWords.Add(RoundAndClipTo20BitSignedNumber(fixedPointExpansionThreshold));
            }

            return expansionThresholdWords;
        }

        private decimal CalculateGainStep(int timeConstantMillisec)
        {
            // A zero time constant or a zero ratio throws DivideByZeroException, as decimal
            // division does.
            return ((decimal.One / ExpansionRatio - decimal.One) * 25 - 2) * 1000 * FftBins.NumberOfBins /
                   FftBins.SampleRateHz / timeConstantMillisec;
        }

        private static long RoundAndClipTo20BitSignedNumber(decimal valueToRoundAndClip)
        {
            // Example: 600000 clips to 524287 (0x7FFFF), and -1 masks to 0xFFFFF.
            decimal roundClippedValue =
                CommonMath.ClipToLimits(CommonMath.StandardRound(valueToRoundAndClip, 0),
                    -524288M, 524287M);
            return (int) roundClippedValue & 0xFFFFF;
        }
    }
}
