/*
 * Maps an FFT bin count to its channel compensation value; only the three listed counts are
 * supported.
 */
using System;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
  internal static class WolverineCommonMethods
  {
    public static int GetChannelCompensation(int numFftBins)
    {
      // Each doubling of the bin count adds 2: 16 gives 5, 32 gives 7 and 64 gives 9, while a
      // count such as 48 throws ArgumentException.
      switch (numFftBins)
      {
        case 16: return 5;
        case 32: return 7;
        case 64: return 9;
        default: throw new ArgumentException("Cannot get channel compensation. Unsupported number of fft bins '" + numFftBins.ToString() + "'");
      }
    }
  }
}
