/*
 * Public action that refreshes global and logging module history by running two
 * SendCommandAndCopyHistory steps on one connection. The first step pairs the global modules read
 * command with the global module EEPROM and RAM history ids. The second pairs the logging modules
 * read command with the logging module ids. It returns no items.
 */
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    class ReadLoggingAndGlobalModuleDataAction : EulearAction
    {
        public ReadLoggingAndGlobalModuleDataAction(int readLoggingModulesCommand, int readGlobalModulesCommand)
        {
            ReadLoggingModulesCommand = readLoggingModulesCommand;
            ReadGlobalModulesCommand = readGlobalModulesCommand;
        }

        public int ReadLoggingModulesCommand { get; private set; }

        public int ReadGlobalModulesCommand { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var globalModulesSub = new SendCommandAndCopyHistory(
                ReadGlobalModulesCommand,
                CommandHistoryIds.GlobalModuleEEPROM,
                CommandHistoryIds.GlobalModuleRAM);

            var loggingModulesSub = new SendCommandAndCopyHistory(
                ReadLoggingModulesCommand,
                CommandHistoryIds.LoggingModuleEEPROM,
                CommandHistoryIds.LoggingModuleRAM);

            // Both steps share the connection agent and command histories taken from this call's
            // parameters.
            var connectionAgent = eulearActionParams.ConnectionAgent;
            var commandHistories = eulearActionParams.CommandHistories;
            // The global step runs first. If its Execute throws, the logging step never runs and
            // the logging histories are left as they were.
            globalModulesSub.Execute(connectionAgent, commandHistories);
            loggingModulesSub.Execute(connectionAgent, commandHistories);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ReadLoggingAndGlobalModuleDataActionIds.Action);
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
