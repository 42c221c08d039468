/*
 * Public action that runs one SendCommandAndCopyHistory step, built from its load command and the
 * global module EEPROM and RAM history ids, on the current connection. It returns no items.
 */
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    class ReadGlobalModuleDataAction : EulearAction
    {
        public ReadGlobalModuleDataAction(int loadGlobalModuleDataCommand)
        {
            LoadGlobalModuleDataCommand = loadGlobalModuleDataCommand;
        }

        public int LoadGlobalModuleDataCommand { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // A new step is built on each call and holds only the command and the two history ids.
            // Execute then uses this call's connection agent and command histories.
            var globalModulesSub = new SendCommandAndCopyHistory(
                LoadGlobalModuleDataCommand,
                CommandHistoryIds.GlobalModuleEEPROM,
                CommandHistoryIds.GlobalModuleRAM);
            globalModulesSub.Execute(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ReadGlobalModuleDataActionIds.Action);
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
