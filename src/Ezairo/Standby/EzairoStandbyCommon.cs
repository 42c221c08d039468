/*
 * Builds the block reader-writer for the standby module by pairing the caller's connection agent
 * with the global-module RAM command history and the standby write and read command IDs.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.Standby
{
    internal static class EzairoStandbyCommon
    {
        private const int StandbyReadCommandId = 0x801292;
        private const int StandbyWriteCommandId = 0x800292;


        public static EzairoReaderWriter16WordBlocks CreateBlockReaderWriter(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory globalModuleHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];
            // The write ID goes before the read ID in the constructor's arguments, and 18 is
            // passed through unchanged.
            return new EzairoReaderWriter16WordBlocks(18, connectionAgent, globalModuleHistory, StandbyWriteCommandId, StandbyReadCommandId);
        }
    }
}
