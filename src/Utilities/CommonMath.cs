using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Rounding, clipping, bit and decibel helpers. Standard rounding takes halves away from zero,
    /// so 0.5 becomes 1 and -2.5 becomes -3.
    /// </summary>
    public static class CommonMath
    {
        public static int StandardRound(double value)
        {
            return (int)System.Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static long StandardRound(decimal value)
        {
            return (long)System.Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static decimal StandardRound(decimal value, int decimals)
        {
            return System.Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Limits value to min..max inclusive.
        /// </summary>
        public static decimal ClipToLimits(decimal value, decimal min, decimal max)
        {
            return System.Math.Min(System.Math.Max(value, min), max);
        }

        /// <summary>
        /// True when every bit of mask is set in value.
        /// </summary>
        public static bool BitsAreSet(this long value, long mask)
        {
            return (value & mask) == mask;
        }

        /// <summary>
        /// The value of the given bit when condition is true; 0 when it is false or null.
        /// </summary>
        public static long SetBitIf(bool? condition, int bit)
        {
            return condition == true ? 1L << bit : 0L;
        }

        /// <summary>
        /// Bits needed to hold any value from min to max once min is subtracted, e.g. 1 to 4
        /// needs 2 bits and 0 to 128 needs 8.
        /// </summary>
        public static int CalcNumBitsRequiredToRepresentRange(int min, int max)
        {
            var numBits = 0;
            for (var span = max - min; span > 0; span >>= 1)
            {
                numBits++;
            }
            return numBits;
        }

        /// <summary>
        /// Sums the values as powers and returns the total in dB: 10 * log10(sum of 10^(x/10)).
        /// Two values of 0 dB give 3.01 dB.
        /// </summary>
        public static decimal DecibelPowerSum(IEnumerable<decimal> values_dB)
        {
            return (decimal)(10.0 * System.Math.Log10(values_dB.Sum(x => System.Math.Pow(10.0, (double)x / 10.0))));
        }
    }
}
