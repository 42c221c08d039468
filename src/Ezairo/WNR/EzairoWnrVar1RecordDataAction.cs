/*
 * Converts the basic WNR module settings to and from fitting table record 31. When WNR is enabled,
 * GetFittingTableItem bit-packs dual-mic enable, suppression strength, the chi-squared threshold
 * and the dual-mic detection threshold. Otherwise it emits the record with null data.
 * SetFromFittingTable finds record 31, checks its length, unpacks the same fields, and sets
 * Enabled by whether the record was present. GenerateRecordData and SetFromRecordData must keep
 * the same field order and bit widths, or values would shift into the wrong fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    internal class EzairoWnrVar1RecordDataAction : RecordDataAction
    {
        private const int WnrVar1RecordId = 31;
        /// <summary>
        /// These are the record lengths accepted on read, one per layout; GenerateRecordData always
        /// asks for the 64-bin advanced length of 24.
        /// </summary>
        private const int WnrVar1RecordDataSizeSimple = 1;
        private const int WnrVar1RecordDataSizeAdvanced32Bins = 13;
        private const int WnrVar1RecordDataSizeAdvanced64Bins = 24;
        private const int WnrVar1RecordDataSizeAdvanced128Bins = 44;

        private readonly VariableBitValuePackerFactory bitPackerFactory;

        public EzairoWnrVar1RecordDataAction(VariableBitValuePackerFactory bitPackerFactory)
        {
            this.bitPackerFactory = bitPackerFactory;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.WNR.WnrRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var wnrModule = program[PropertyItemIds.WNR.WnrPropertyItemIds.WnrModule];
            // With WNR disabled, the item still carries record id 31, but its data is null.
            IEnumerable<int> recordData = null;
            if (wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.Enabled].AsBool())
            {
                recordData = GenerateRecordData(wnrModule, bitPackerFactory.GetPacker(true));
            }
            return new FittingTableItem(WnrVar1RecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var wnrModule = program[PropertyItemIds.WNR.WnrPropertyItemIds.WnrModule];

            // Only the first record with id 31 is used; any later duplicates are ignored.
            var wnrItem = fittingTableItems.FirstOrDefault(x => x.RecordId == WnrVar1RecordId);
            bool itemFound = wnrItem != null;
            if (itemFound)
            {
                var recordData = wnrItem.RecordData;
                ValidateRecordDataSize(recordData);
                SetFromRecordData(bitPackerFactory.GetUnpacker(recordData, WnrVar1RecordDataSizeAdvanced64Bins, true), wnrModule);
            }
            // Enabled follows only the record's presence, so a table without record 31 turns WNR
            // off and leaves the other WNR fields as they were.
            wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.Enabled].SetBool(itemFound);
        }

        private static IEnumerable<int> GenerateRecordData(PropertyItem wnrModule, IVariableBitValuesPacker bitPacker)
        {
            // Suppression strength is stored one-based: choice index 0 is written as 1, and
            // SetFromRecordData subtracts 1 when it reads it back.
            var suppressionStrength = ((WnrSuppressionStrengthChoice)(object) wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.SuppressionStrength].AsChoice().Value).Index + 1;
            var dualMicModeEnabled = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicModeEnabled].AsBool();
            // The chi-squared threshold is stored in tenths and truncated: 2.37 becomes 23 and
            // reads back as 2.3. The 7-bit field holds at most 127, which is 12.7.
            var dualMicDetectionChiSquaredThreshold =
                (int)(wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicDetectionChiSquaredThreshold].GetDecimal() * 10.0m);
            var dualMicDetectionThreshold_dBSPL = (int)wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicDetectionThreshold_dBSPL].GetDecimal();

            // The field layout uses 19 bits in all: 1 bit for dual-mic enable, 4 bits for
            // strength, 7 bits for chi-squared tenths and 7 bits for the detection threshold in dB
            // SPL.
            bitPacker.AddValue(dualMicModeEnabled ? 1 : 0, 1);
            bitPacker.AddValue(suppressionStrength, 4);
            bitPacker.AddValue(dualMicDetectionChiSquaredThreshold, 7);
            bitPacker.AddValue(dualMicDetectionThreshold_dBSPL, 7);

            return bitPacker.GetPackedData(WnrVar1RecordDataSizeAdvanced64Bins);
        }

        private static void SetFromRecordData(IVariableBitValuesUnpacker bitUnpacker, PropertyItem wnrModule)
        {
            var suppressionStrengthChoicePropertyItem = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.SuppressionStrength].AsChoice();

            var dualMicModeEnabledPropertyItem = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicModeEnabled].AsChoice();

            var dualMicDetectionChiSquaredThresholdPropertyItem = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicDetectionChiSquaredThreshold];

            var dualMicDetectionThreshold_dBSPLPropertyItem = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicDetectionThreshold_dBSPL];

            // Fields are retrieved in packing order; the property items above are looked up in a
            // different order, which has no effect on the result.
            dualMicModeEnabledPropertyItem.SetBool(bitUnpacker.RetrieveBitsAsValue(1) != 0);
            // A stored strength of 0 would index -1, which falls outside AllChoices, because
            // strength is written one-based.
            suppressionStrengthChoicePropertyItem.SetByChoice(WnrSuppressionStrengthChoice.AllChoices[bitUnpacker.RetrieveBitsAsValue(4) - 1]);
            dualMicDetectionChiSquaredThresholdPropertyItem.SetDecimal(bitUnpacker.RetrieveBitsAsValue(7) / 10.0m);
            dualMicDetectionThreshold_dBSPLPropertyItem.SetDecimal(bitUnpacker.RetrieveBitsAsValue(7));
        }

        private static void ValidateRecordDataSize(IEnumerable<int> recordData)
        {
            int dataSize = recordData.Count();
            // Any of the four known lengths passes; any other length throws before any field,
            // Enabled included, is changed.
            if (dataSize != WnrVar1RecordDataSizeSimple &&
                dataSize != WnrVar1RecordDataSizeAdvanced32Bins &&
                dataSize != WnrVar1RecordDataSizeAdvanced64Bins &&
                dataSize != WnrVar1RecordDataSizeAdvanced128Bins)
            {
                throw new InvalidOperationException("Invalid RecordData for WNR.");
            }
        }
    }
}
