/*
 * Immutable preset holding a count of low-frequency suppression bins, low- and high-frequency
 * compression ratios, and two integer sequences of detection thresholds and knee points.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    internal class WnrPreset
    {
        public WnrPreset(int numLowFrequencySuppressionBins,
            decimal lowFrequencyCompressionRatio, decimal highFrequencyCompressionRatio,
            IEnumerable<int> singleMicDetectionThresholds, IEnumerable<int> kneePoints)
        {
            NumLowFrequencySuppressionBins = numLowFrequencySuppressionBins;
            LowFrequencyCompressionRatio = lowFrequencyCompressionRatio;
            HighFrequencyCompressionRatio = highFrequencyCompressionRatio;
            // ToArray copies both sequences at construction, so later changes to the caller's
            // collections, or re-running a lazy query, leave the preset unchanged; a null sequence
            // throws ArgumentNullException.
            SingleMicDetectionThresholds = singleMicDetectionThresholds.ToArray();
            KneePoints = kneePoints.ToArray();
        }

        public int NumLowFrequencySuppressionBins { get; private set; }

        public decimal LowFrequencyCompressionRatio { get; private set; }

        public decimal HighFrequencyCompressionRatio { get; private set; }

        public IEnumerable<int> SingleMicDetectionThresholds { get; private set; }

        public IEnumerable<int> KneePoints { get; private set; }
    }
}
