/*
 * Sends one global-module save command through SendCommandAndCopyHistory. The command number comes
 * from the constructor, and the GlobalModuleRAM and GlobalModuleEEPROM history ids are passed in
 * that order. The action is public and returns no property items.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal class WriteGlobalModuleDataAction : EulearAction
  {
    public WriteGlobalModuleDataAction(int saveGlobalModuleDataCommand)
    {
      SaveGlobalModuleDataCommand = saveGlobalModuleDataCommand;
    }

    public int SaveGlobalModuleDataCommand { get; private set; }
    
    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {
      // The command is built fresh on each call, so nothing is carried between runs except what
      // the shared CommandHistories holds.
      var writeGlobalModuleDataCommand = new SendCommandAndCopyHistory(SaveGlobalModuleDataCommand,
                                                                       CommandHistoryIds.GlobalModuleRAM,
                                                                       CommandHistoryIds.GlobalModuleEEPROM);
      writeGlobalModuleDataCommand.Execute(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories);
      return EmptyActionResult;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      return new PropertyGroup(PropertyItemIds.Framework.WriteGlobalModuleDataActionIds.Action);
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
