/*
 * Converts the WNR module settings to and from fitting-table record 24. When WNR is enabled,
 * writing stores a single int with the dual-mic flag in the low byte and the suppression strength
 * code in the next byte; when disabled, the record data is null. On reading, the mere presence of
 * record 24 means enabled. If the record is absent, only the enabled flag is set (to false), and
 * strength and dual-mic keep their current values.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Wolverine.WNR
{
    internal class WolverineWnrRecordDataAction : RecordDataAction
    {
        private const int WolverineWnrRecordId = 24;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.WNR.WnrRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var wnrModule = program[PropertyItemIds.WNR.WnrPropertyItemIds.WnrModule];
            var enabled = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.Enabled].AsBool();
            // The cast assumes the choice value is a WnrSuppressionStrengthChoice; any other type
            // throws InvalidCastException.
            var suppressionStrength = (WnrSuppressionStrengthChoice)wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.SuppressionStrength].AsChoice().Value;
            var dualMicModeEnabled = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicModeEnabled].AsBool();

            IEnumerable<int> bytes = null;
            if (enabled)
            {
                int dualMicModeEnabledByte = dualMicModeEnabled ? 1 : 0;
                int suppressionStrengthRecordWord = GetSuppressionStrengthRecordDataWord(suppressionStrength);
                // Example: dual mic on and strength index 2 give (3 << 8) | 1 = 0x0301 = 769.
                int combined = dualMicModeEnabledByte | ((suppressionStrengthRecordWord & 0xFF) << 8);
                bytes = new [] { combined };
            }

            return new FittingTableItem(WolverineWnrRecordId, bytes);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var wnrModule = program[PropertyItemIds.WNR.WnrPropertyItemIds.WnrModule];
            var enabled = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.Enabled];
            var suppressionStrength = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.SuppressionStrength].AsChoice();
            var dualMicModeEnabled = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicModeEnabled];

            var wnrFittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == WolverineWnrRecordId);
            var wnrEnabled = (wnrFittingTableItem != null);
            if (wnrEnabled)
            {
                // Only the first record-data element is decoded; any further elements are ignored.
                var bytes = wnrFittingTableItem.RecordData.First();
                var dualMicModeEnabledByte = (bytes & 0x00FF);
                var suppressionStrengthRecordWordByte = (bytes & 0xFF00) >> 8;

                var dualMicModeEnabledValue = (dualMicModeEnabledByte != 0);
                var suppressionStrengthField = GetChoiceFromSuppressionStrengthRecordDataWord(suppressionStrengthRecordWordByte);

                suppressionStrength.Value = suppressionStrengthField;
                dualMicModeEnabled.SetBool(dualMicModeEnabledValue);
            }

            // This is set in both branches, after the other fields, so a missing record always
            // leaves WNR disabled.
            enabled.SetBool(wnrEnabled);
        }

        private static int GetSuppressionStrengthRecordDataWord(WnrSuppressionStrengthChoice choice)
        {
            // Strength is stored one-based, so the first choice is written as 1.
            return choice.Index + 1;
        }

        private static WnrSuppressionStrengthChoice GetChoiceFromSuppressionStrengthRecordDataWord(int suppressionStrengthRecordDataWord)
        {
            // A stored value of 0, or one past the last choice, makes ElementAt throw
            // ArgumentOutOfRangeException.
            return WnrSuppressionStrengthChoice.AllChoices.ElementAt(suppressionStrengthRecordDataWord - 1);
        }
    }
}
