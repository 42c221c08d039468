using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// A class containing various constants used in the code alongside helpers to
    /// convert aid independent constants to values suitable for the fitted platform.
    /// </summary>
    internal static class StandardConstants
    {
        internal const int DualMicInputMode = 4;

        /// <summary>
        /// A power ratio of 2 is about 3.01 dB and an amplitude ratio of 2 is about 6.02 dB.
        /// </summary>
        internal const decimal DecibelMagnitudeToLogBase2 = 3.01M;
        internal const decimal DecibelGainToLogBase2 = 6.02M;

        /// <summary>
        /// Standard audiological frequencies (in Hz)
        /// </summary>
        internal static IEnumerable<decimal> StandardAudiologicalFrequencies
        {
            get
            {
                // With a 16000 Hz sample rate the Nyquist frequency is 8000 Hz, so the list stops
                // at 6000 Hz.
                return CreateAudiologicalFrequenciesLessThanNyquist(16000M);
            }
        }

        /// <summary>
        /// A list of all audiological frequencies (in Hz)
        /// </summary>
        internal static IEnumerable<decimal> AllAudiologicalFrequencies
        {
            get
            {
                // Must stay in ascending order: TakeWhile stops at the first frequency at or above
                // Nyquist.
                return new[] { 125M, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 9000, 10000, 11200 };
            }
        }

        /// <summary>
        /// Audiological frequencies (in Hz) below the Nyquist frequency of the given sample rate
        /// </summary>
        internal static IEnumerable<decimal> CreateAudiologicalFrequenciesLessThanNyquist(decimal sampleRateHz)
        {
            // Strict comparison, so a frequency exactly at Nyquist is excluded.
            return StandardConstants.AllAudiologicalFrequencies.TakeWhile(f => (f < sampleRateHz / 2M));
        }
    }
}
