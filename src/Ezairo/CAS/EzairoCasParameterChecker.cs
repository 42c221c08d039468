/*
 * Holds the allowed ranges for CAS parameters and exposes one static check per parameter kind.
 * Each check hands the value or values, the bounds, a unit label and a name to the shared
 * ExceptionMethods helpers, which throw on an out-of-range value. Single values go through
 * ThrowInvalidOperationIfValueOutOfRange and sequences go through
 * ThrowInvalidOperationIfAnyOutOfRange. No state is held, so the checks may be called in any
 * order.
 */
using System.Collections.Generic;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    using static ExceptionMethods;

    internal static class EzairoCasParameterChecker
    {
        // Raw CAS Commands
        private const int OffsetMin = -100;
        private const int OffsetMax = 100;

        private const int MaximumGainMin = -65;
        private const int MaximumGainMax = 100;

        private const int MinimumGainRangeMin = 0;
        private const int MinimumGainRangeMax = 48;

        private const int DeltaMin = -20;
        private const int DeltaMax = 20;

        private const int OutputMagnitudeMin = 0;
        private const int OutputMagnitudeMax = 140;

        private const int WapSnrThresholdMin = -10;
        private const int WapSnrThresholdMax = 20;

        private const int WapAdaptionTimeMin = 1;
        private const int WapAdaptionTimeMax = 15;

        private const int OutputMagnitudeSlewMin = 20;
        private const int OutputMagnitudeSlewMax = 60;

        /// <summary>
        /// The slew and percentile bounds are decimal fields, whereas the others are int constants;
        /// both kinds are passed to the helpers as range bounds.
        /// </summary>
        private static readonly decimal GainSlewMin = 1;
        private static readonly decimal GainSlewMax = 9;

        private static readonly decimal PercentileMin = 1;
        private static readonly decimal PercentileMax = 99;



        /// <summary>
        /// A single gain is held to the same -65 to 100 dB range as the maximum gain sequences, so
        /// a value of 120 dB throws.
        /// </summary>
        public static void ThrowIfGainInvalid(string name, decimal maxGain_dB)
        {
            ThrowInvalidOperationIfValueOutOfRange(name, "dB", maxGain_dB, MaximumGainMin, MaximumGainMax);
        }

        public static void ThrowIfGainsInvalid(string name, IEnumerable<decimal> maxGains_dB)
        {
            ThrowInvalidOperationIfAnyOutOfRange(maxGains_dB, MaximumGainMin, MaximumGainMax, "dB", name);
        }

        /// <summary>
        /// This checks the spread between each maximum and its paired minimum, not the minimums
        /// themselves. Max 30 with min 10 gives 20 and passes, and max 60 with min 5 gives 55,
        /// which exceeds 48. A minimum above its maximum gives a negative spread, which falls below
        /// the literal 0; that 0 equals MinimumGainRangeMin.
        /// </summary>
        public static void ThrowIfMinGainsInvalid(string name, IEnumerable<decimal> minGains_dB, IEnumerable<decimal> maxGains_dB)
        {
            ThrowInvalidOperationIfAnyOutOfRange(maxGains_dB.EulearZip(minGains_dB, (max, min) => max - min), 0, MinimumGainRangeMax, "dB", name);
        }

        public static void ThrowIfOutputMagnitudeInvalid(string name, decimal magnitude_dBSPL)
        {
            ThrowInvalidOperationIfValueOutOfRange(name, "dB SPL", magnitude_dBSPL, OutputMagnitudeMin, OutputMagnitudeMax);
        }

        public static void ThrowIfOutputMagnitudesInvalid(string name, IEnumerable<decimal> magnitudes_dBSPL)
        {
            ThrowInvalidOperationIfAnyOutOfRange(magnitudes_dBSPL, OutputMagnitudeMin, OutputMagnitudeMax, "dB SPL", name);
        }

        /// <summary>
        /// Unlike the other checks, this one takes the values first and the message text second, so
        /// callers must pass its arguments in that order.
        /// </summary>
        public static void ThrowIfOffsetsInvalid(IEnumerable<decimal> offsetsInFftBins_dB, string msgPrefix)
        {
            ThrowInvalidOperationIfAnyOutOfRange(offsetsInFftBins_dB, OffsetMin, OffsetMax, "dB", msgPrefix);
        }

        public static void ThrowIfDeltasInvalid(string name, IEnumerable<decimal> deltas_dB)
        {
            ThrowInvalidOperationIfAnyOutOfRange(deltas_dB, DeltaMin, DeltaMax, "dB", name);
        }

        /// <summary>
        /// Both WAP checks supply their own fixed names and units, so callers pass only the value.
        /// </summary>
        public static void ThrowIfWapSnrThresholdInvalid(decimal wapSnrThreshold_dB)
        {
            ThrowInvalidOperationIfValueOutOfRange("SNR Threshold", "dB", wapSnrThreshold_dB, WapSnrThresholdMin, WapSnrThresholdMax);
        }

        public static void ThrowIfWapAdaptionTimeInvalid(decimal wapAdaptionTime_s)
        {
            ThrowInvalidOperationIfValueOutOfRange("Adaption Time", "s", wapAdaptionTime_s, WapAdaptionTimeMin, WapAdaptionTimeMax);
        }

        public static void ThrowIfOutputMagnitudeSlewIsInvalid(string name, decimal slew_dB_per_s)
        {
            ThrowInvalidOperationIfValueOutOfRange(name, "dB per s", slew_dB_per_s, OutputMagnitudeSlewMin, OutputMagnitudeSlewMax);
        }

        public static void ThrowIfGainSlewIsInvalid(string name, decimal slew_dB_per_s)
        {
            ThrowInvalidOperationIfValueOutOfRange(name, "dB per s", slew_dB_per_s, GainSlewMin, GainSlewMax);
        }

        public static void ThrowIfPercentileIsInvalid(string name, decimal percentile)
        {
            ThrowInvalidOperationIfValueOutOfRange(name, "%", percentile, PercentileMin, PercentileMax);
        }
            
    }
    
}
