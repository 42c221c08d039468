/*
 * Keeps the MDA block read and write base commands in one place and builds the block reader-writer
 * that both MDA actions use, logging to the direct-to-EEPROM command history.
 */
using TorreVik.Eulear.EulearApi.History;

namespace TorreVik.Eulear.EulearApi.Wolverine.MDA
{
    internal static class WolverineMdaCommon
    {
        public const int ReadBaseCommand = 30;
        public const int WriteBaseCommand = 14;

        public static WolverineReaderWriter32ByteBlocksExtraDataStartBit8
            CreateBlockReaderWriter(ConnectionAgent connectionAgent, CommandHistories commandHistories)
        {
            return new WolverineReaderWriter32ByteBlocksExtraDataStartBit8(connectionAgent,
                commandHistories[CommandHistoryIds.DirectToEEPROM], ReadBaseCommand, WriteBaseCommand);
        }
    }
}
