/*
 * Reads the same SNR estimate block as the computed SNR action but returns it undecoded for
 * inspection. The block is unpacked in the same layout: one 18-bit value per band, a 12-bit gap,
 * then another value per band. Three collections are returned: the first run, the second run, and
 * every word of the read buffer.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;


namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    internal class EzairoCasReadSnrEstimateRawAction : EulearAction
    {
        private readonly int baseCasCommandNumber;

        public EzairoCasReadSnrEstimateRawAction(int baseCasCommandNumber)
        {
            this.baseCasCommandNumber = baseCasCommandNumber;
        }

        /// <summary>
        /// This matches the computed SNR action's command number, so both actions issue one device
        /// command: base 2 gives 0x819002 + 0x20 = 0x819022.
        /// </summary>
        private int CommandNumber => 0x819002 + (this.baseCasCommandNumber << 4);

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            
            int[] buffer = eulearActionParams.ConnectionAgent.ReadData(CommandNumber, (int)EzairoCasReadSnrEstimateCommandLengths.SnrEstWordOut).Select(x => (int)x).ToArray();
            var signalValues = new List<decimal>();
            var noiseValues = new List<decimal>();
            var unpacker = VariableBitValuePackerFactory.LegacyInstance.GetUnpacker(buffer, 24, false);
            const int numBands = (int)EzairoCasReadSnrEstimateCommandLengths.Bins;
            for (int i = 0; i < numBands; i++)
            {
                // Values are stored exactly as unpacked, without the fixed-point scaling or power
                // conversion that the computed action applies.
                int wordIn = unpacker.RetrieveBitsAsValue(18);
                signalValues.Add(wordIn);
            }

            unpacker.RetrieveBitsAsValue(12);
            for (int i = 0; i < numBands; i++)
            {
                int wordIn = unpacker.RetrieveBitsAsValue(18);
                noiseValues.Add(wordIn);
            }

            var signalValuesProperty = new NumericCollectionPropertyItem(CasReadSnrEstimateRawActionIds.Out.SignalAndNoiseChannelLog2Values);
            signalValuesProperty.Values.AddRange(signalValues);

            var noiseValuesProperty = new NumericCollectionPropertyItem(CasReadSnrEstimateRawActionIds.Out.NoiseChannelLog2Values);
            noiseValuesProperty.Values.AddRange(noiseValues);

            var rawWordsProperty = new NumericCollectionPropertyItem(CasReadSnrEstimateRawActionIds.Out.RawWords);
            // Every buffer word is copied in order, so this collection also covers the 12-bit gap
            // and any bits after the second run.
            foreach (var word in buffer)
            {

                rawWordsProperty.Values.Add(word);
            }

            return new PropertyItem[] { signalValuesProperty, noiseValuesProperty, rawWordsProperty };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CasReadSnrEstimateRawActionIds.Action);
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
