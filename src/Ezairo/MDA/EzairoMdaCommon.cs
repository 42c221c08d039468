/*
 * Holds the MDA read and write command ids and builds the block reader-writer bound to the
 * DirectToEEPROM command history.
 */
using TorreVik.Eulear.EulearApi.History;

namespace TorreVik.Eulear.EulearApi.Ezairo.MDA
{
    static class EzairoMdaCommon
    {
        public const int ReadBaseCommand = 0x800110;
        public const int WriteBaseCommand = 0x800100;

        public static EzairoReaderWriter16WordBlocksExtraDataStartBit12 CreateBlockReaderWriter(ConnectionAgent connectionAgent, CommandHistories commandHistories)
        {
            return new EzairoReaderWriter16WordBlocksExtraDataStartBit12(connectionAgent, commandHistories[CommandHistoryIds.DirectToEEPROM], ReadBaseCommand, WriteBaseCommand);
        }
    }
}
