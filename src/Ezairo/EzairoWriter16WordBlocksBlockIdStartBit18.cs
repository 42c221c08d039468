/*
 * Write-only wrapper that fixes the 16-word block id at bit 18. Because no read command is passed,
 * the inner writer does not mirror history entries and cannot read.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    using System.Collections.Generic;
    using History;

    internal class EzairoWriter16WordBlocksBlockIdStartBit18
    {
        private const int BlockIdStartBit = 18;

        public EzairoWriter16WordBlocksBlockIdStartBit18(ConnectionAgent connectionAgent, CommandHistory commandHistory, int baseWriteCommand)
        {
            ReaderWriter = new EzairoReaderWriter16WordBlocks(BlockIdStartBit, connectionAgent, commandHistory, baseWriteCommand);
        }

        private EzairoReaderWriter16WordBlocks ReaderWriter { get; set; }

        public void Write(int startBlockId, IEnumerable<long> wordsToWrite)
        {
            ReaderWriter.Write(startBlockId, wordsToWrite);
        }
    }
}
