/*
 * Builds the block reader/writer that fitting table reads and writes share. It is bound to the
 * connection agent and the ProgramRAM command history and is given fixed base read and write
 * commands, so both directions reach the same device memory.
 */
using TorreVik.Eulear.EulearApi.History;

namespace TorreVik.Eulear.EulearApi.Ezairo.FittingTable
{
    internal static class EzairoFittingTableCommon
    {
        public const int BaseReadCommand = 0x800011;
        public const int BaseWriteCommand = 0x800001;

        public static EzairoReaderWriter16WordBlocksExtraDataStartBit12 CreateBlockReaderWriter(EulearActionParams eulearActionParams)
        {
            return new EzairoReaderWriter16WordBlocksExtraDataStartBit12(
                eulearActionParams.ConnectionAgent,
                eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM],
                BaseReadCommand,
                BaseWriteCommand);
        }
    }
}
