/*
 * Three small numeric helpers for the 24-bit DSP word format. One does a ceiling division of a
 * word count into 16-word blocks, one derives a gain from an FFT bin count, and one rounds a
 * decimal and truncates it to a single 24-bit word.
 */
using System;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal static class EzairoCommonMethods
    {
        public static int CalcNumberOfBlocksNeededForNumberOfWords(int numberOfWords)
        {
            return ((numberOfWords + EzairoConstants.Num24BitDataWordsPerBlock) - 1) / EzairoConstants.Num24BitDataWordsPerBlock;
        }

        public static decimal GetFftGainFor(int numberOfFftBins)
        {
            return 3.01m * ((2m * Convert.ToDecimal(Math.Log(numberOfFftBins, 2))) + 10m);
        }

        public static long RoundAndMaskDspWord(decimal d)
        {
            return 0xFFFFFFL & CommonMath.StandardRound((double)d);
        }
    }
}
