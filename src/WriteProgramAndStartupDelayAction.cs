/*
 * Runs the startup-delay write and then the program write as one public action. Both actions are
 * looked up in the ActionStore by name and called with the same parameters. Their returned items
 * are discarded. Its definition exposes a single numeric ProgramIndexToWrite property.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal class WriteProgramAndStartupDelayAction : EulearAction
  {
    public WriteProgramAndStartupDelayAction(int numPrograms)
    {
      NumPrograms = numPrograms;
    }

    public int NumPrograms { get; private set; }

    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {

      // Both names are checked before either action runs, so a missing one stops the whole
      // operation with nothing written. The startup-delay action is checked first, so if both are
      // absent the message names it.
      if (!eulearActionParams.ActionStore.ContainsEulearActionWithName(PropertyItemIds.Framework.WriteStartupDelayActionIds.Action))
      {
        throw new System.InvalidOperationException("Cannot WriteProgramAndStartupDelay. Missing " + PropertyItemIds.Framework.WriteStartupDelayActionIds.Action);
      }

      if (!eulearActionParams.ActionStore.ContainsEulearActionWithName(PropertyItemIds.Framework.WriteProgramActionIds.Action))
      {
        throw new System.InvalidOperationException("Cannot WriteProgramAndStartupDelay. Missing " + PropertyItemIds.Framework.WriteProgramActionIds.Action);
      }

      var writeStartupDelayAction = eulearActionParams.ActionStore.GetEulearActionByName(PropertyItemIds.Framework.WriteStartupDelayActionIds.Action);
      var writeProgramAction = eulearActionParams.ActionStore.GetEulearActionByName(PropertyItemIds.Framework.WriteProgramActionIds.Action);

      // The startup delay is written before the program; if it throws, the program write is
      // skipped.
      writeStartupDelayAction.DoAction(eulearActionParams);
      writeProgramAction.DoAction(eulearActionParams);

      return EmptyActionResult;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      var propertyItems = new PropertyItem[]
                              {
                                  new NumericPropertyItem(PropertyItemIds.Framework.WriteProgramAndStartupDelayActionIds.ProgramIndexToWrite)
                              };


      return new PropertyGroup(PropertyItemIds.Framework.WriteProgramAndStartupDelayActionIds.Action, propertyItems);
    }

    public override IEnumerable<string> GetTags()
    {
      return StandardTags.EmptyTags;
    }

    public override bool IsPublic()
    {
      return true;
    }
  }
}
