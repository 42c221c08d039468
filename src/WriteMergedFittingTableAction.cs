/*
 * Merges freshly recorded fitting-table items into the table already on the device and writes back
 * the result. Items come from every RecordDataAction-tagged action for PropertyToActOn. The
 * existing table is read through FittingTableReader, combined with MergeWith, and written with
 * FittingTableWriter.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal class WriteMergedFittingTableAction : EulearAction
  {
    public WriteMergedFittingTableAction(FittingTableWriter fittingTableWriter, FittingTableReader fittingTableReader)
    {
      FittingTableWriter = fittingTableWriter;
      FittingTableReader = fittingTableReader;
    }

    public FittingTableWriter FittingTableWriter { get; private set; }
    public FittingTableReader FittingTableReader { get; private set; }

    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {
      var fittingTableItems =
          eulearActionParams.ActionStore.GetEulearActionsWithTag(StandardTags.RecordDataAction)
                        .Cast<RecordDataAction>()
                        .Select(recordDataAction => recordDataAction.GetFittingTableItem(eulearActionParams.PropertyToActOn))
                        .Where(fittingTableItem => fittingTableItem != null)
                        .ToArray();

      // The device read happens before any write, so the merge starts from the current stored
      // table.
      var fittingTable = FittingTableReader.ReadFittingTable(eulearActionParams).MergeWith(fittingTableItems);

      FittingTableWriter.WriteFittingTable(fittingTable, eulearActionParams);

      return EmptyActionResult;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      return new PropertyGroup(PropertyItemIds.Framework.WriteMergedFittingTableActionIds.Action);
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
