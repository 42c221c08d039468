/*
 * Maps whether a program's InputModule choice is this module into a fitting table item and back.
 * Saving yields an item under RecordId, with an empty array when the choice matches and null
 * otherwise; loading selects this module's choice whenever any item carries RecordId.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Simple record action that maps inputmodule to the fitting table.
    /// </summary>
    internal class SimpleInputModuleRecordDataAction : RecordDataAction
    {
        public SimpleInputModuleRecordDataAction(string inputModulePropertyItemId, int recordId)
        {
            this.InputModulePropertyItemId = inputModulePropertyItemId;
            this.RecordId = recordId;
        }

        public string InputModulePropertyItemId { get; private set; }

        public int RecordId { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(InputModulePropertyItemId + "RecordDataAction");
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            // An item is produced in both cases, so the record id is always present; only the
            // data, empty array versus null, marks whether this module was chosen.
            return program[PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier.Equals(InputModulePropertyItemId)
                ? new FittingTableItem(RecordId, new int[0])
                : new FittingTableItem(this.RecordId, null);
        }

        /// <summary>
        /// If fittingtableitem with key RecordId exists then set this input module,
        /// otherwise don't do anything
        /// </summary>
        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            // Only the record id is checked, so an item whose data is null still selects this
            // module here.
            if (fittingTableItems.FirstOrDefault(x => x.RecordId.Equals(RecordId)) != null)
            {
                // Look for the property item in InputModule choice directly without searching in PropertyCollection
                var inputModuleChoicePropertyItem = program[PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice();
                var choice = inputModuleChoicePropertyItem.Choices.FirstOrDefault(x => x.ChoiceIdentifier.Equals(InputModulePropertyItemId));
                // Throws when the InputModule choice list has no entry with this module's id,
                // rather than leaving the value unchanged.
                if (choice == null)
                {
                    throw new System.InvalidOperationException("Could not set InputModule from FittingTable. InputModule does not contain choice for " + InputModulePropertyItemId);
                }

                inputModuleChoicePropertyItem.Value = choice;
            }
        }
    }
}
