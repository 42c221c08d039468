/*
 * Converts a program's wind noise reduction module settings to and from one fitting-table record
 * with id 31. GetFittingTableItem packs the suppression strength into the high byte and the
 * dual-mic flag into the low byte of a single value. SetFromFittingTable unpacks that value, and
 * whether the record is present decides the module's enabled state.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using System.Collections.Generic;
using System.Linq;
using PropertyIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR.WnrPropertyItemIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    internal class EzairoWnrVar0RecordDataAction : RecordDataAction
    {
        private const int WnrVar0RecordId = 31;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.WNR.WnrRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            PropertyItem module = program[PropertyIds.WnrModule];
            // When the module is disabled, recordData stays null and the record is still returned
            // with id 31 but no data.
            List<int> recordData = null;
            if (module[PropertyIds.Enabled].AsBool())
            {
                WnrSuppressionStrengthChoice suppressionStrength = (WnrSuppressionStrengthChoice)module[PropertyIds.SuppressionStrength].AsChoice().Value;
                bool dualMicModeEnabled = module[PropertyIds.DualMicModeEnabled].AsBool();

                // The choice index is zero-based and is stored one higher: index 2 with dual mic
                // on packs to (3 << 8) | 1 = 769.
                int wnrSuppressionStrength = suppressionStrength.Index + 1;
                recordData = new List<int> { ((wnrSuppressionStrength & 0xFF) << 8) | (dualMicModeEnabled ? 1 : 0) };
            }
            return new FittingTableItem(WnrVar0RecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            PropertyItem module = program[PropertyIds.WnrModule];
            // A missing record is read as a disabled module, and the strength and dual-mic
            // settings are then left unchanged.
            FittingTableItem item = fittingTableItems.FirstOrDefault(x => x.RecordId == WnrVar0RecordId);
            bool enabled = item != null;

            if (enabled)
            {
                var data = item.RecordData.ToArray();
                // Exactly one packed value is accepted; any other count throws before any property
                // is changed.
                if (data.Length != 1)
                {
                    throw new System.InvalidOperationException("Invalid RecordData for WNR.");
                }

                ChoicePropertyItem suppressionItem = module[PropertyIds.SuppressionStrength].AsChoice();
                ChoicePropertyItem dualItem = module[PropertyIds.DualMicModeEnabled].AsChoice();

                int data0 = data[0];
                // Reversing the packing, 769 gives a high byte of 3, so choice index 2, and a
                // non-zero low byte of 1, so dual mic is on.
                int wnrStrengthPresets = (data0 & 0xFF00) >> 8;
                int wnrStrengthChoice = wnrStrengthPresets - 1;
                bool wnrDualMicModeEnabled = (data0 & 0xFF) != 0;

                suppressionItem.Value = suppressionItem.Choices[wnrStrengthChoice];
                dualItem.SetBool(wnrDualMicModeEnabled);
            }

            // The enabled flag is written on both paths, after the other settings.
            module[PropertyIds.Enabled].SetBool(enabled);
        }
    }
}
