/*
 * Converts a program's mixed mode settings to and from fitting table record 10. Writing emits one
 * 16-bit word holding the mic input scale, or null data when the input module is not mixed mode.
 * Reading takes the first word of record 10, stores it as the mic input scale, then selects mixed
 * mode as the input module. A missing record or null data leaves the program unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MixedMode;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.MixedMode
{
    internal class WolverineMixedModeRecordDataAction : RecordDataAction
    {
        private const int WolverineMixedModeRecordId = 10;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(MixedModeRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            bool mixedModeEnabled 
                = program[StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier.Equals(
                    MixedModePropertyItemIds.MixedModeModule);

            if (!mixedModeEnabled)
            {
                // The method returns null data rather than no item, so record 10 is produced
                // whether or not mixed mode is selected.
                return new FittingTableItem(WolverineMixedModeRecordId, null);
            }

            PropertyItem mixedModeProperties = program[MixedModePropertyItemIds.MixedModeModule];

            List<int> recordData = new List<int>();

            // The cast truncates toward zero, so -6.7 becomes -6 and only whole values are stored.
            int scaledGainFixedPoint = (int)mixedModeProperties[MixedModePropertyItemIds.MicInputScale_dB].GetDecimal();

            // The mask keeps the low 16 bits in two's complement, e.g. -6 becomes 0xFFFA.
            recordData.Add(scaledGainFixedPoint & 0xFFFF);

            return new FittingTableItem(WolverineMixedModeRecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            FittingTableItem mixedModeFittingTableItem =
                fittingTableItems.FirstOrDefault(x => x.RecordId == WolverineMixedModeRecordId);

            if (mixedModeFittingTableItem == null || mixedModeFittingTableItem.RecordData == null)
            {
                return;
            }

            IEnumerable<int> recordData = mixedModeFittingTableItem.RecordData;
            
            FixedPointType fixedPointType = new FixedPointType(true, 15, 0);
            // Only the first word is used; a record with empty data fails here.
            decimal micInputScaleGainDb = fixedPointType.FixedPointToDecimal(recordData.First());

            // The scale is written before the input module choice is looked up, so a throw from
            // that lookup leaves the new scale in place.
            program[MixedModePropertyItemIds.MixedModeModule][MixedModePropertyItemIds.MicInputScale_dB]
                .SetDecimal(micInputScaleGainDb);
            
            SetInputModuleChoiceToMixedMode(program);
        }

        private static void SetInputModuleChoiceToMixedMode(PropertyItem program)
        {
            ChoicePropertyItem inputModuleChoiceItem = program[StandardPropertyItemIds.InputModule].AsChoice();

            // The choice is matched by identifier against the mixed mode group id, the same test
            // GetFittingTableItem uses to see whether mixed mode is on.
            var mixedModeChoice = inputModuleChoiceItem.Choices
                .FirstOrDefault(x => x.ChoiceIdentifier.Equals(MixedModePropertyItemIds.MixedModeModule));

            if (mixedModeChoice == null)
            {
                throw new System.InvalidOperationException(
                    $"Could not set InputModule from FittingTable. InputModule does not contain choice for {MixedModePropertyItemIds.MixedModeModule}");
            }

            inputModuleChoiceItem.Value = mixedModeChoice;
        }
    }
}
