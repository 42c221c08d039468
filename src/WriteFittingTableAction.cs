/*
 * Writes a fitting table built from this session's recorded data. Every action tagged
 * RecordDataAction is asked for its item for PropertyToActOn. Items that are null or have null
 * RecordData are dropped. The rest go to the injected FittingTableWriter, and the action is not
 * public.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal class WriteFittingTableAction : EulearAction
  {
    public WriteFittingTableAction(FittingTableWriter fittingTableWriter)
    {
      FittingTableWriter = fittingTableWriter;
    }

    public FittingTableWriter FittingTableWriter { get; private set; }

    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {
      // Cast throws InvalidCastException if any tagged action is not a RecordDataAction. ToArray
      // runs the query once before writing begins.
      var fittingTableItems =
          eulearActionParams.ActionStore.GetEulearActionsWithTag(StandardTags.RecordDataAction)
                        .Cast<RecordDataAction>()
                        .Select(recordDataAction => recordDataAction.GetFittingTableItem(eulearActionParams.PropertyToActOn))
                        .Where(fittingTableItem => fittingTableItem != null && fittingTableItem.RecordData != null)
                        .ToArray();

      FittingTableWriter.WriteFittingTable(fittingTableItems, eulearActionParams);

      return EmptyActionResult;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      return new PropertyGroup(PropertyItemIds.Framework.WriteFittingTableActionIds.Action);
    }

    public override IEnumerable<string> GetTags()
    {
      return StandardTags.EmptyTags;
    }

    public override bool IsPublic()
    {
      return false;
    }
  }
}
