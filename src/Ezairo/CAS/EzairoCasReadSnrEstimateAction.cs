/*
 * Reads the device's packed SNR estimate block and reduces it to one SNR figure in dB. The read
 * words are unpacked into a run of 18-bit fixed-point values, one per band, followed by a 12-bit
 * gap and a second run of one value per band. Each value is treated as a base-2 logarithm and
 * turned into a linear power before the runs are summed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    internal class EzairoCasReadSnrEstimateAction : EulearAction
    {
        private readonly int baseCasCommandNumber;

        // Bit Packer Factory for decoding SNR values.
        private static readonly VariableBitValuePackerFactory bitPackerFactory = VariableBitValuePackerFactory.LegacyInstance;

        public EzairoCasReadSnrEstimateAction(int baseCasCommandNumber)
        {
            this.baseCasCommandNumber = baseCasCommandNumber;
        }

        /// <summary>
        /// Same arithmetic as the input level command: base 2 gives 0x819002 + 0x20 = 0x819022.
        /// </summary>
        private int CommandNumber => 0x819002 + (this.baseCasCommandNumber << 4);

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
           
            int[] buffer = eulearActionParams.ConnectionAgent.ReadData(CommandNumber, (int)EzairoCasReadSnrEstimateCommandLengths.SnrEstWordOut).Select(x => (int)x).ToArray();
            var unpacker = bitPackerFactory.GetUnpacker(buffer, 24, false);
            var sfpInfo = new FixedPointType(true, 7, 10);
            List<double> linearSignaValues = new List<double>();
            const int numBands = (int) EzairoCasReadSnrEstimateCommandLengths.Bins;
            for (int i = 0; i < numBands; i++)
            {
                int wordIn = unpacker.RetrieveBitsAsValue(18);
                decimal wordInS7P10 = sfpInfo.FixedPointToDecimal(wordIn);
                double wordInLinear = Math.Pow(2, (double)wordInS7P10);
                linearSignaValues.Add(wordInLinear);
            }

            // Discards 12 bits between the two runs; the raw action skips the same gap, so both
            // actions read the second run from the same position.
            unpacker.RetrieveBitsAsValue(12);
            List<double> linearNoiseValues = new List<double>();
            for (int i = 0; i < numBands; i++)
            {
                int wordIn = unpacker.RetrieveBitsAsValue(18);
                decimal wordInS7P10 = sfpInfo.FixedPointToDecimal(wordIn);
                double wordInLinear = Math.Pow(2, (double)wordInS7P10);
                linearNoiseValues.Add(wordInLinear);
            }

            // The second run's sum becomes the denominator, and the first sum minus the second
            // becomes the numerator, both as absolute values. Example: sums of 30 and 10 give 20 /
            // 10 = 2, which is about 3.01 dB.
            double powerSignal = linearNoiseValues.Sum();
            double powerNoise = linearSignaValues.Sum() - powerSignal;
            powerSignal = Math.Abs(powerSignal);
            double powerSigmaEst = Math.Abs(powerNoise);

            // A zero denominator is replaced with the smallest positive double, so a zero
            // numerator yields 0 instead of NaN and then falls to the floor below.
            if (powerSignal <= 0)
            {
                powerSignal = double.Epsilon;
            }

            double snrRatio = powerSigmaEst / powerSignal;
            // Ratios under 0.5 are clamped, so the reported value never drops below about -3.01
            // dB.
            if (snrRatio < 0.5)
            {
                snrRatio = 0.5;
            }

            double snrResponse_dB = 10*Math.Log10(snrRatio);
            var result = new NumericPropertyItem(CasReadSnrEstimateActionIds.Out.SnrEstimate_dB) {Value = (decimal) snrResponse_dB};
            return new[] { result };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CasReadSnrEstimateActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
