/*
 * Rounds halves away from zero and clips to inclusive limits, called directly on double and
 * decimal values.
 */
namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Extension-syntax forms of the CommonMath methods; each delegates to CommonMath.
    /// </summary>
    public static class CommonMathExtensions
    {
        public static int StandardRound(this double value) => CommonMath.StandardRound(value);

        /// <summary>
        /// Passing 0 decimals keeps the result a decimal, where CommonMath.StandardRound(decimal)
        /// returns a long; 2.5 gives 3 and -2.5 gives -3.
        /// </summary>
        public static decimal StandardRound(this decimal value) => CommonMath.StandardRound(value, 0);

        public static decimal StandardRound(this decimal value, int decimals) => CommonMath.StandardRound(value, decimals);

        public static decimal ClipToLimits(this decimal value, decimal min, decimal max) => CommonMath.ClipToLimits(value, min, max);
    }
}
