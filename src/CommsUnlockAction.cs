/*
 * Base class for non-public unlock actions whose definition carries a single numeric unlock key.
 * Subclasses read that key with GetCommsUnlockCode and call ThrowCommsUnlockFailException when
 * unlocking fails.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal abstract class CommsUnlockAction : EulearAction
  {
    protected static long GetCommsUnlockCode(EulearActionParams eulearActionParams)
    {
      var codePropertyItem = eulearActionParams.PropertyToActOn[PropertyItemIds.Framework.CommsUnlockActionIds.UnlockKey].AsNumeric();
      return (long)codePropertyItem.Value;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      var items = new[] { new NumericPropertyItem(PropertyItemIds.Framework.CommsUnlockActionIds.UnlockKey) };
      var retval = new PropertyGroup(PropertyItemIds.Framework.CommsUnlockActionIds.Action, items);
      return retval;
    }

    public override bool IsPublic()
    {
      return false;
    }

    public override IEnumerable<string> GetTags()
    {
      return StandardTags.EmptyTags;
    }

    internal static void ThrowCommsUnlockFailException(EulearActionParams eulearActionParams)
    {
      // The key is read again from the parameters to build the message, so the same parameters
      // must still hold the unlock-key item, or the lookup fails before this exception is thrown.
      throw new CommsUnlockFailException("Comms unlock failed. Key used: " + GetCommsUnlockCode(eulearActionParams));
    }
  }
}
