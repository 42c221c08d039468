/*
 * Converts a program's MCNS settings to and from its fitting-table record, record id 8.
 * GetFittingTableItem reads the active channels' values, converts them to integers and bit-packs
 * five arrays in a fixed order. SetFromFittingTable reads them back with an unpacker in that same
 * order, so the two methods must change together. Each array is stored as an 8-bit item count,
 * then the items at a fixed width, then padding bits. A disabled module is written as a record
 * with null data, and a missing or empty record reads back as disabled.
 */
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.EulearApi.PropertyItems;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCNS;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCNS
{
    internal class EzairoMcnsRecordDataAction : RecordDataAction
    {
        private readonly VariableBitValuePackerFactory bitPackerFactory;

        private const int EzairoMcnsRecordId = 8;

        // These values are the number of bits dedicated to MCNS parameters for MCNS version 1.1.
        private const int NumBitsPerExpansionThreshold = 7;
        private const int NumBitsPerExpansionRatio = 7;
        private const int NumBitsPerTimeConstant = 10;

        public EzairoMcnsRecordDataAction(int numFftBins, VariableBitValuePackerFactory bitPackerFactory)
        {
            NumFftBins = numFftBins;
            this.bitPackerFactory = bitPackerFactory;
        }

        public int NumFftBins { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(McnsRecordDataActionIds.Action);
        }

        /// <summary>
        /// Channels are looked up by index text, "0" up to NumberOfActiveChannels minus one, which
        /// are the names the module definition gives them.
        /// </summary>
        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var mcnsProperties = program[McnsPropertyItemIds.McnsModule];
            var isEnabled = mcnsProperties[McnsPropertyItemIds.Enabled].AsBool();
            // A disabled module has no record: null data removes it.
            if (!isEnabled)
            {
                var bypassedMcnsFittingTableItem = new FittingTableItem(EzairoMcnsRecordId, null);
                return bypassedMcnsFittingTableItem;
            }

            // The cast truncates the decimal count. Each channel value below is truncated the same
            // way.
            var numActiveChannels = (int)(mcnsProperties[McnsPropertyItemIds.NumberOfActiveChannels].GetDecimal());
            var channels = mcnsProperties[McnsPropertyItemIds.Channels];

            var channelStartBins = new int[numActiveChannels];
            var expansionThresholds = new int[numActiveChannels];
            var expansionRatios = new int[numActiveChannels];
            var offsetTimeConstants = new int[numActiveChannels];
            var onsetTimeConstants = new int[numActiveChannels];

            for (int i = 0; i < numActiveChannels; i++)
            {
                var channel = channels[i.ToString()];
                channelStartBins[i] = (int)channel[McnsPropertyItemIds.StartBin].GetDecimal();
                expansionThresholds[i] = (int)channel[McnsPropertyItemIds.ExpansionThreshold_dBSPL].GetDecimal();
                // The ratio is stored in hundredths, so 0.7 becomes 70, which fits the 7-bit field
                // (largest 127). Digits past the second decimal are dropped by the cast, so 0.705
                // also becomes 70.
                expansionRatios[i] = (int)(channel[McnsPropertyItemIds.ExpansionRatio].GetDecimal() * 100);
                offsetTimeConstants[i] = (int)channel[McnsPropertyItemIds.OffsetTimeConstant_ms].GetDecimal();
                onsetTimeConstants[i] = (int)channel[McnsPropertyItemIds.OnsetTimeConstant_ms].GetDecimal();
            }

            // Example with one active channel and 128 FFT bins: the start-bin array takes 8 count
            // bits, 7 value bits and 1 padding bit. Each time-constant array takes 8 + 10 + 6
            // bits.
            var bitPacker = bitPackerFactory.GetPacker();
            var numChannelStartBins = GetNumBitsPerStartBin();
            PackArray(bitPacker, channelStartBins, numChannelStartBins);
            PackArray(bitPacker, expansionThresholds, NumBitsPerExpansionThreshold);
            PackArray(bitPacker, expansionRatios, NumBitsPerExpansionRatio);
            PackArray(bitPacker, offsetTimeConstants, NumBitsPerTimeConstant);
            PackArray(bitPacker, onsetTimeConstants, NumBitsPerTimeConstant);

            var packedData = bitPacker.GetPackedData();
            return new FittingTableItem(EzairoMcnsRecordId, packedData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var mcnsProperties = program[McnsPropertyItemIds.McnsModule];

            var mcnsRecordData = fittingTableItems.FirstOrDefault(x => x.RecordId == EzairoMcnsRecordId);
            var isMcnsRecordDataPresent = (mcnsRecordData != null && mcnsRecordData.RecordData != null && mcnsRecordData.RecordData.Any());
            // Enablement is inferred from the presence of a record that holds data. A record with
            // no data is treated as disabled and is not unpacked.
            if (isMcnsRecordDataPresent)
            {
                var recordData = mcnsRecordData.RecordData;

                var bitsUnpacker = bitPackerFactory.GetUnpacker(recordData);

                var numChannelStartBins = GetNumBitsPerStartBin();
                var channelStartBins = UnpackArray(bitsUnpacker, numChannelStartBins);
                var expansionThresholds = UnpackArray(bitsUnpacker, NumBitsPerExpansionThreshold);
                // Dividing by 100.0M reverses the hundredths encoding, so a stored 70 reads back
                // as 0.70.
                var expansionRatios = UnpackArray(bitsUnpacker, NumBitsPerExpansionRatio).Select(x => x/100.0M).ToArray();
                var offsetTimeConstants = UnpackArray(bitsUnpacker, NumBitsPerTimeConstant);
                var onsetTimeConstants = UnpackArray(bitsUnpacker, NumBitsPerTimeConstant);

                // The channel count comes from the start-bin array, and the other arrays are
                // indexed with it, so they are expected to hold at least as many items. Channel
                // groups past that count keep their current values.
                var numActiveChannels = channelStartBins.Length;
                mcnsProperties[McnsPropertyItemIds.NumberOfActiveChannels].SetDecimal(numActiveChannels);

                var channels = mcnsProperties[McnsPropertyItemIds.Channels];
                for (int i = 0; i < numActiveChannels; i++)
                {
                    var channel = channels[i.ToString()];
                    channel[McnsPropertyItemIds.StartBin].SetDecimal(channelStartBins[i]);
                    channel[McnsPropertyItemIds.ExpansionThreshold_dBSPL].SetDecimal(expansionThresholds[i]);
                    channel[McnsPropertyItemIds.ExpansionRatio].SetDecimal(expansionRatios[i]);
                    channel[McnsPropertyItemIds.OffsetTimeConstant_ms].SetDecimal(offsetTimeConstants[i]);
                    channel[McnsPropertyItemIds.OnsetTimeConstant_ms].SetDecimal(onsetTimeConstants[i]);
                }
            }

            // Set after the branch so it reflects the record in both cases; it is false when no
            // record is found.
            mcnsProperties[McnsPropertyItemIds.Enabled].SetBool(isMcnsRecordDataPresent);
        }

        /// <summary>
        /// This is the only use of NumFftBins here: 128 bins give 7-bit start bins, and any other
        /// count gives 6 bits.
        /// </summary>
        private int GetNumBitsPerStartBin()
        {
            return NumFftBins == 128 ? 7 : 6;
        }

        /// <summary>
        /// The count field is 8 bits wide. UnpackArray reads that count first and uses it to size
        /// its result, so both sides must agree on widths and padding.
        /// </summary>
        private static void PackArray(IVariableBitValuesPacker packer, int[] itemsToPack, int numBitsPerItem)
        {
            var numberOfItems = itemsToPack.Length;
            packer.AddValue(numberOfItems, 8);
            foreach (var item in itemsToPack)
            {
                packer.AddValue(item, numBitsPerItem);
            }

            var numPaddingBits = GetNumPaddingBitsAtEndOfPackedArray(numberOfItems, numBitsPerItem);
            packer.AddValue(0, numPaddingBits);
        }

        private static int[] UnpackArray(IVariableBitValuesUnpacker unpacker, int numBitsPerItem)
        {
            var numberOfItems = unpacker.RetrieveBitsAsValue(8);
            var unpackedItems = new int[numberOfItems];

            for (int i = 0; i < numberOfItems; i++)
            {
                unpackedItems[i] = unpacker.RetrieveBitsAsValue(numBitsPerItem);
            }

            var numPaddingBits = GetNumPaddingBitsAtEndOfPackedArray(numberOfItems, numBitsPerItem);
            unpacker.RetrieveBitsAsValue(numPaddingBits);

            return unpackedItems;
        }

        /// <summary>
        /// Padding depends only on the item bits, since the 8-bit count is already a whole byte.
        /// Example: 4 items of 7 bits make 28 bits, 28 % 8 = 4, so 4 padding bits bring the total
        /// to 32.
        /// </summary>
        private static int GetNumPaddingBitsAtEndOfPackedArray(int numItems, int numBitsPerItem)
        {
            var totalBits = numItems*numBitsPerItem;
            var leftoverBits = totalBits%8;
            var numPaddingBits = 8 - leftoverBits; // Note: this pads even when there are zero leftover bits
            return numPaddingBits;
        }
    }
}
