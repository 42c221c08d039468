/*
 * Reads the fitting table through a FittingTableReader and passes the items to every action tagged
 * RecordDataAction. Each of those actions applies the items to the property being acted on. The
 * action returns no items and is not public. ReadProgramAction runs it by name.
 */
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    class ReadFittingTableAction : EulearAction
    {
        public ReadFittingTableAction(FittingTableReader fittingTableReader)
        {
            FittingTableReader = fittingTableReader;
        }

        public FittingTableReader FittingTableReader { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            IEnumerable<FittingTableItem> items = FittingTableReader.ReadFittingTable(eulearActionParams);
            // Every action with this tag is cast to RecordDataAction, so a tagged action of
            // another type throws InvalidCastException. ToArray collects all tagged actions before
            // any of them is updated.
            foreach (var action in eulearActionParams.ActionStore.GetEulearActionsWithTag(StandardTags.RecordDataAction).Cast<RecordDataAction>().ToArray())
            {
                action.SetFromFittingTable(items, eulearActionParams.PropertyToActOn);
            }
            return new PropertyItem[0];
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ReadFittingTableActionIds.Action);
        }

        public override bool IsPublic()
        {
            return false;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }
    }
}
