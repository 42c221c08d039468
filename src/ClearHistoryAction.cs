/*
 * A public action that clears every command history held in the action parameters and returns the
 * empty action result. Its definition is a property group with no items.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal class ClearHistoryAction : EulearAction
  {
    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {
      eulearActionParams.CommandHistories.ClearAllHistory();
      return EulearAction.EmptyActionResult;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      return new PropertyGroup(PropertyItemIds.Framework.ClearHistoryActionIds.Action);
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
