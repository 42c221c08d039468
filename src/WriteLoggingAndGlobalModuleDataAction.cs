/*
 * Sends the logging-module and global-module write commands in turn. Each goes through its own
 * SendCommandAndCopyHistory, paired with that module kind's RAM and EEPROM history ids. Both use
 * the same connection agent and command histories. The constructor takes the logging command
 * number first.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
  internal class WriteLoggingAndGlobalModuleDataAction : EulearAction
  {
    public WriteLoggingAndGlobalModuleDataAction(int writeLoggingModulesCommand, int writeGlobalModulesCommand)
    {
      WriteLoggingModulesCommand = writeLoggingModulesCommand;
      WriteGlobalModulesCommand = writeGlobalModulesCommand;
    }

    public int WriteLoggingModulesCommand { get; private set; }
    public int WriteGlobalModulesCommand { get; private set; }

    public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
    {
      // The global command is built first but runs second; construction order does not decide send
      // order.
      var writeGlobalModulesCommand = new SendCommandAndCopyHistory(WriteGlobalModulesCommand,
                                                                    CommandHistoryIds.GlobalModuleRAM,
                                                                    CommandHistoryIds.GlobalModuleEEPROM);

      var writeLoggingModulesCommand = new SendCommandAndCopyHistory(WriteLoggingModulesCommand,
                                                                     CommandHistoryIds.LoggingModuleRAM,
                                                                     CommandHistoryIds.LoggingModuleEEPROM);

      var connectionAgent = eulearActionParams.ConnectionAgent;
      var commandHistories = eulearActionParams.CommandHistories;

      // Logging is sent before global. If the logging Execute throws, the exception propagates and
      // the global command is never sent.
      writeLoggingModulesCommand.Execute(connectionAgent, commandHistories);
      writeGlobalModulesCommand.Execute(connectionAgent, commandHistories);

      return EmptyActionResult;
    }

    public override PropertyGroup CreateActionDefinition()
    {
      return new PropertyGroup(PropertyItemIds.Framework.WriteLoggingAndGlobalModuleDataActionIds.Action);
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
