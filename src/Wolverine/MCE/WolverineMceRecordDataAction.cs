/*
 * Converts MCE settings to and from fitting-table record 8. An enabled program writes three words,
 * and a disabled program writes the record with null data. The first word packs the expansion
 * ratio (times 100, rounded) into bits 8–15 and the integer threshold into bits 0–7. Onset and
 * offset time constants follow as truncated whole milliseconds. Reading reverses this packing, and
 * whether the record is present sets the enabled flag.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine.MCE
{
    internal class WolverineMceRecordDataAction : RecordDataAction
    {
        private const int WolverineMceRecordId = 8;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.MCE.MceRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            PropertyItem mceModule = program[PropertyItemIds.MCE.McePropertyItemIds.MceModule];
            bool enabled = mceModule[PropertyItemIds.MCE.McePropertyItemIds.Enabled].AsBool();
            decimal expansionThreshold_dBSPL = mceModule[PropertyItemIds.MCE.McePropertyItemIds.ExpansionThreshold_dBSPL].GetDecimal();
            decimal expansionRatio = mceModule[PropertyItemIds.MCE.McePropertyItemIds.ExpansionRatio].GetDecimal();
            decimal onsetTimeConstant_ms = mceModule[PropertyItemIds.MCE.McePropertyItemIds.OnsetTimeConstant_ms].GetDecimal();
            decimal offsetTimeConstant_ms = mceModule[PropertyItemIds.MCE.McePropertyItemIds.OffsetTimeConstant_ms].GetDecimal();

            IEnumerable<int> recordData = null;
            if (enabled)
            {
                // The shift binds before the OR, so the ratio byte sits above the threshold byte.
                // For example, ratio 0.50 and threshold 45 give 50 << 8 | 45 = 12845 (0x322D).
                // Nothing here checks that either part fits in eight bits.
                int offsetWord = ((int)CommonMath.StandardRound(expansionRatio * 100.0m)) << 8 | (int)expansionThreshold_dBSPL;

                // Word order is fixed: packed word, onset, offset. SetFromFittingTable reads the
                // record back at the same indexes.
                recordData = new[]
                {
                    offsetWord,
                    (int)onsetTimeConstant_ms,
                    (int)offsetTimeConstant_ms
                };
            }

            return new FittingTableItem(WolverineMceRecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            PropertyItem mceModule = program[PropertyItemIds.MCE.McePropertyItemIds.MceModule];
            PropertyItem enabled = mceModule[PropertyItemIds.MCE.McePropertyItemIds.Enabled];
            PropertyItem expansionThreshold_dBSPL = mceModule[PropertyItemIds.MCE.McePropertyItemIds.ExpansionThreshold_dBSPL];
            PropertyItem expansionRatio = mceModule[PropertyItemIds.MCE.McePropertyItemIds.ExpansionRatio];
            PropertyItem onsetTimeConstant_ms = mceModule[PropertyItemIds.MCE.McePropertyItemIds.OnsetTimeConstant_ms];
            PropertyItem offsetTimeConstant_ms = mceModule[PropertyItemIds.MCE.McePropertyItemIds.OffsetTimeConstant_ms];

            FittingTableItem fittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == WolverineMceRecordId);
            bool fittingTableItemExists = fittingTableItem != null;
            if (fittingTableItemExists)
            {
                // Indexing assumes at least three data words. A shorter record throws
                // ArgumentOutOfRangeException.
                List<int> recordData = fittingTableItem.RecordData.ToList();
                int expansionThresholdInt = recordData[0] & 0xFF;
                // Masking bits 8–15 and dividing by 100 restores the ratio at two-decimal
                // precision. Taking 12845 from the example above back out yields 0.50.
                decimal expansionRatio_dB = ((recordData[0] & 0xFF00) >> 8) / 100.0m;
                int onsetTimeConstantInt = recordData[1];
                int offsetTimeConstantInt = recordData[2];

                expansionThreshold_dBSPL.SetDecimal(expansionThresholdInt);
                expansionRatio.SetDecimal(expansionRatio_dB);
                onsetTimeConstant_ms.SetDecimal(onsetTimeConstantInt);
                offsetTimeConstant_ms.SetDecimal(offsetTimeConstantInt);
            }

            // When the record is absent, the other MCE settings keep their previous values and
            // only Enabled becomes false.
            enabled.SetBool(fittingTableItemExists);
        }
    }
}
