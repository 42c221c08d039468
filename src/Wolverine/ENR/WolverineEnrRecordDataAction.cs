/*
 * Converts a program's ENR settings to and from fitting-table record 19, a sequence of unsigned
 * bit fields packed into 16-bit items. The layout is fixed by three tables, walked in the same
 * order in both directions: fields of the ENR group before the channels, one set of fields per
 * active channel, then fields of the ENR group after the channels. Each field is stored as the
 * rounded value of (value minus offset) times multiplier and restored by dividing and adding the
 * offset back. A disabled module is written as null record data, and a missing or null record
 * loads as disabled.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine.ENR
{
    class WolverineEnrRecordDataAction : RecordDataAction
    {
        /// <summary>
        /// Supplies the packer and the unpacker; both use the same 16-bit item size, so a stored
        /// record reads back field by field.
        /// </summary>
        private readonly VariableBitValuePackerFactory bitPackerFactory;

        private const int WolverineEnrRecordId = 19;

        /// <summary>
        /// Width of each item returned by the packer and expected by the unpacker.
        /// </summary>
        private const int PackedItemBitCount = 16;

        public WolverineEnrRecordDataAction(VariableBitValuePackerFactory bitPackerFactory)
        {
            this.bitPackerFactory = bitPackerFactory;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.ENR.EnrRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            if (GetEnrGroup(program).IsNull())
            {
                throw new System.ArgumentException("Cannot get Enr RecordData. Program group does not contain Enr PropertyItems");
            }

            // Disabled ENR writes no fields at all, only the record id with null data.
            if (!GetEnrEnabledPropertyItem(program).AsBool())
            {
                return new FittingTableItem(WolverineEnrRecordId, null);
            }
            else
            { 
                var packer = bitPackerFactory.GetPacker(true);
                // Order is significant: NumberOfActiveChannels is packed here, before the channel
                // fields whose count it gives.
                PackRecordDataFromGroup(packer, GetEnrGroup(program), PackingInfosPreChannels);
                PackRecordDataFromGroupsIn(packer, GetActiveEnrChannels(program), PackingInfosChannels);
                PackRecordDataFromGroup(packer, GetEnrGroup(program), PackingInfosPostChannels);

                return new FittingTableItem(WolverineEnrRecordId, packer.GetPackedData(PackedItemBitCount));
            }
        }

        private static PropertyItem GetEnrGroup(PropertyItem program)
        {
            return program[PropertyItemIds.ENR.EnrPropertyItemIds.EnrModule];
        }

        /// <summary>
        /// Returns the first NumberOfActiveChannels groups of Channels. The decimal is truncated to
        /// int, and Take yields fewer groups when the list is shorter; for example, a count of 4
        /// over 3 channels packs 3.
        /// </summary>
        private static IEnumerable<PropertyItem> GetActiveEnrChannels(PropertyItem program)
        {
            var enrGroup = GetEnrGroup(program);
            var numberOfActiveChannels = (int)enrGroup[PropertyItemIds.ENR.EnrPropertyItemIds.NumberOfActiveChannels].GetDecimal();
            return ((PropertyGroup)enrGroup[PropertyItemIds.ENR.EnrPropertyItemIds.Channels]).Take(numberOfActiveChannels);
        }

        /// <summary>
        /// Properties missing from the group are skipped and add no bits, so the layout depends on
        /// which items the group holds.
        /// </summary>
        private static void PackRecordDataFromGroup(IVariableBitValuesPacker packer, PropertyItem propertyGroup, IEnumerable<RecordDataPackingInfo> packingInfos)
        {
            foreach (var item in packingInfos)
            {
                item.AddPropertyToPackerIfItExists(packer, propertyGroup);
            }
        }

        private static void UnpackRecordDataFromGroup(IVariableBitValuesUnpacker unpacker, PropertyItem propertyGroup, IEnumerable<RecordDataPackingInfo> packingInfos)
        {
            foreach (var item in packingInfos)
            {
                item.ExtractPropertyFromPackerIfItExists(unpacker, propertyGroup);
            }
        }

        private static void PackRecordDataFromGroupsIn(IVariableBitValuesPacker packer, IEnumerable<PropertyItem> propertyItems, IEnumerable<RecordDataPackingInfo> packingInfos)
        {
            // Materialised once, so the same table can be walked for every channel without
            // re-enumerating it.
            var packingInfosArray = packingInfos as IList<RecordDataPackingInfo> ?? packingInfos.ToList();
            foreach (var channelGroup in propertyItems)
            {
                PackRecordDataFromGroup(packer, channelGroup, packingInfosArray);
            }
        }

        private static void UnpackRecordDataFromGroupsIn(IVariableBitValuesUnpacker unpacker, IEnumerable<PropertyItem> propertyItems, IEnumerable<RecordDataPackingInfo> packingInfos)
        {
            var packingInfosArray = packingInfos as IList<RecordDataPackingInfo> ?? packingInfos.ToList();
            foreach (var channelGroup in propertyItems)
            {
                UnpackRecordDataFromGroup(unpacker, channelGroup, packingInfosArray);
            }
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            if (GetEnrGroup(program).IsNull())
            {
                throw new System.ArgumentException("Cannot set Enr RecordData from FittingTable. Program group does not contain Enr PropertyItems");
            }

            // Only the first item with record id 19 is used; any others are ignored.
            var fittingTableItem = fittingTableItems.FirstOrDefault(fti => fti.RecordId == WolverineEnrRecordId);

            if (fittingTableItem == null || fittingTableItem.RecordData == null)
            {
                GetEnrEnabledPropertyItem(program).SetBool(false);
                return;
            }

            GetEnrEnabledPropertyItem(program).SetBool(true);

            var unpacker = bitPackerFactory.GetUnpacker(fittingTableItem.RecordData, PackedItemBitCount, true);

            // NumberOfActiveChannels is unpacked here first, so the channel step below reads the
            // restored count, not the one the program held before.
            UnpackRecordDataFromGroup(unpacker, GetEnrGroup(program), PackingInfosPreChannels);
            UnpackRecordDataFromGroupsIn(unpacker, GetActiveEnrChannels(program), PackingInfosChannels);
            UnpackRecordDataFromGroup(unpacker, GetEnrGroup(program), PackingInfosPostChannels);
        }

        private static PropertyItem GetEnrEnabledPropertyItem(PropertyItem program)
        {
            return GetEnrGroup(program)[PropertyItemIds.ENR.EnrPropertyItemIds.Enabled];
        }

        /// <summary>
        /// Fields of the ENR group before the channels. A 4-bit unsigned field holds raw 0 to 15,
        /// so with offset 1 the smoothing factors can represent 1 to 16, and the channel count can
        /// represent 1 to 64 in 6 bits.
        /// </summary>
        private static readonly RecordDataPackingInfo[] PackingInfosPreChannels =
        {
            RecordDataPackingInfo.CreateWithOffset(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseFallingSmoothingFactor, 1M, 4),
            RecordDataPackingInfo.CreateWithOffset(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseHoldSmoothingFactor, 1M, 4),
            RecordDataPackingInfo.CreateWithOffset(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseNormalSmoothingFactor, 1M, 4),
            RecordDataPackingInfo.CreateWithOffset(PropertyItemIds.ENR.EnrPropertyItemIds.NumberOfActiveChannels, 1M, 6),
        };

        /// <summary>
        /// Shared by the channel table and the post-channel table. In each group it is packed only
        /// if that group contains the item, so it takes bits once per group that holds it.
        /// </summary>
        private static readonly RecordDataPackingInfo SpeechAdaptiveRecordDataPackingInfo = 
            RecordDataPackingInfo.CreateWithOffset(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor, 1M, 4);

        /// <summary>
        /// Per-channel fields, packed for each active channel in turn. Example:
        /// NoiseThreshold_dBSPL 40 with offset 10 stores 30 in 6 bits, and ExpansionTransitionRatio
        /// 0.5 with multiplier 100 stores 50 in 7 bits. UpperNoiseThreshold_dBSPL 70 with offset 40
        /// and multiplier 0.5 stores 15 in 5 bits, which unpacks as 15 / 0.5 + 40 = 70.
        /// </summary>
        private static readonly RecordDataPackingInfo[] PackingInfosChannels =
        {
            RecordDataPackingInfo.Create(PropertyItemIds.ENR.EnrPropertyItemIds.StartBin, 6),
            RecordDataPackingInfo.Create(PropertyItemIds.ENR.EnrPropertyItemIds.MaxAttenuation_dB, 5),
            RecordDataPackingInfo.Create(PropertyItemIds.ENR.EnrPropertyItemIds.SnrThreshold_dB, 5),
            RecordDataPackingInfo.CreateWithOffset(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseThreshold_dBSPL, 10, 6),
            RecordDataPackingInfo.CreateWithMultiplier(PropertyItemIds.ENR.EnrPropertyItemIds.ExpansionTransitionRatio, 100, 7),
            RecordDataPackingInfo.CreateWithMultiplier(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseReductionRatio_dB_Per_dBSPL, 10, 4),
            RecordDataPackingInfo.CreateWithMultiplierAndOffset(PropertyItemIds.ENR.EnrPropertyItemIds.UpperNoiseThreshold_dBSPL, 40, 0.5M, 5),
            SpeechAdaptiveRecordDataPackingInfo
        };

        /// <summary>
        /// Fields of the ENR group packed after all channels.
        /// </summary>
        private static readonly RecordDataPackingInfo[] PackingInfosPostChannels =
        {
            SpeechAdaptiveRecordDataPackingInfo,
            RecordDataPackingInfo.CreateWithOffset(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechNonAdaptiveSmoothingFactor, 1M, 4),
        };

        /// <summary>
        /// Describes one bit field: which property it holds, its width, and the linear offset and
        /// multiplier between the property value and the stored integer.
        /// </summary>
        private class RecordDataPackingInfo
        {
            private RecordDataPackingInfo(string propertyItemId, decimal offset, decimal multiplier, int bitsForStorage, bool isSigned)
            {
                PropertyItemId = propertyItemId;
                Offset = offset;
                Multiplier = multiplier;
                NumberOfBitsForStorage = bitsForStorage;
                // Chooses signed or unsigned reading once, at construction; every table entry here
                // uses the unsigned default.
                ValueFromBitsRetriever = isSigned ? 
                    (Func<IVariableBitValuesUnpacker, int, int>)((u, b) => u.RetrieveBitsAsSignedValue(b)) : 
                    ((u, b) => u.RetrieveBitsAsValue(b));
            }

            public static RecordDataPackingInfo Create(string propertyItemId, int bitsForStorage, bool isSigned = false)
            {
                return new RecordDataPackingInfo(propertyItemId, 0, 1, bitsForStorage, isSigned);
            }

            public static RecordDataPackingInfo CreateWithOffset(string propertyItemId, decimal offset, int bitsForStorage, bool isSigned = false)
            {
                return new RecordDataPackingInfo(propertyItemId, offset, 1, bitsForStorage, isSigned);
            }

            public static RecordDataPackingInfo CreateWithMultiplier(string propertyItemId, decimal multiplier, int bitsForStorage, bool isSigned = false)
            {
                return new RecordDataPackingInfo(propertyItemId, 0, multiplier, bitsForStorage, isSigned);
            }

            /// <summary>
            /// The argument order puts offset before multiplier.
            /// </summary>
            public static RecordDataPackingInfo CreateWithMultiplierAndOffset(string propertyItemId, decimal offset, decimal multiplier, int bitsForStorage, bool isSigned = false)
            {
                return new RecordDataPackingInfo(propertyItemId, offset, multiplier, bitsForStorage, isSigned);
            }

            public void AddPropertyToPackerIfItExists(IVariableBitValuesPacker packer, PropertyItem propertyGroup)
            {
                var property = propertyGroup[PropertyItemId];
                if (property.IsNull()) return;

                // Subtracts the offset, scales by the multiplier and rounds to an integer before
                // packing; for example, a smoothing factor of 5 with offset 1 becomes 4. The cast
                // requires the property to be a NumericPropertyItem.
                int value = CommonMath.StandardRound((double)((((NumericPropertyItem)property).Value - Offset) * Multiplier));
                packer.AddValue(value, NumberOfBitsForStorage);
            }

            public void ExtractPropertyFromPackerIfItExists(IVariableBitValuesUnpacker unpacker, PropertyItem propertyGroup)
            {
                var property = propertyGroup[PropertyItemId];
                if (property.IsNull()) return;

                // Inverse of packing: divides the raw integer by the multiplier and adds the
                // offset, so a value rounded on the way in comes back as the rounded figure.
                var value = (ValueFromBitsRetriever.Invoke(unpacker, NumberOfBitsForStorage) / Multiplier) + Offset;
                ((NumericPropertyItem)property).Value = value;
            }

            private decimal Multiplier { get; set; }

            private string PropertyItemId { get; set; }

            private decimal Offset { get; set; }

            private int NumberOfBitsForStorage { get; set; }

            private Func<IVariableBitValuesUnpacker, int, int> ValueFromBitsRetriever { get; set; }
        }
    }
}
