/*
 * Ties fitting-table record 2 to the ADM choice of a program's input module, so the selected input
 * module can be saved in and restored from the fitting table.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineInputModulesRecordDataAction : RecordDataAction
    {
        /// <summary>
        /// Maps fitting-table record ids to input module choice ids. Record 2 is the only entry.
        /// </summary>
        private static readonly Dictionary<int, string> RecordIdToInputModuleChoiceId = new Dictionary<int, string>()
        {
            {2, PropertyItemIds.ADM.AdmPropertyItemIds.AdmModule},
        };

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.Framework.InputModulesRecordDataActionIds.Action);
        }

        /// <summary>
        /// Record 2 with empty data while ADM is the selected input module; null data (record
        /// removed) otherwise.
        /// </summary>
        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            // A record id of 2 with an empty array marks ADM as selected. A null payload marks the
            // record as absent.
            var isAdm = program[PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier == RecordIdToInputModuleChoiceId[2];
            return new FittingTableItem(2, isAdm ? new int[0] : null);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            // Records whose id is not in the map are ignored. If none match, the program is left
            // unchanged.
            FittingTableItem firstSupportedFittingTableItem = fittingTableItems.FirstOrDefault(x =>
                    RecordIdToInputModuleChoiceId.ContainsKey(x.RecordId));
            if (firstSupportedFittingTableItem == null)
            {
                return;
            }

            string inputModuleString =
                RecordIdToInputModuleChoiceId[firstSupportedFittingTableItem.RecordId];
            var inputModuleChoiceProperty =
                    program[PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice();
            var choice =
                inputModuleChoiceProperty.Choices.FirstOrDefault(x => x.ChoiceIdentifier == inputModuleString);
            // Throws if the program's input module choices do not include the mapped choice.
            if (choice == null)
            {
                throw new System.InvalidOperationException(
                    "Cannot set input module choice from fitting table. Input module '" +
                    inputModuleString + "' is not a valid input module choice");
            }
            inputModuleChoiceProperty.Value = choice;
        }
    }
}
