/*
 * Fixes the block id position of the 16-word reader/writer at bit 12 and passes reads and writes
 * straight to it.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    using System.Collections.Generic;
    using History;

    internal class EzairoReaderWriter16WordBlocksExtraDataStartBit12
    {
        private const int BlockIdStartBit = 12;

        /// <summary>
        /// The parameters come as read then write, while the inner constructor takes write then
        /// read; the call below swaps them to match.
        /// </summary>
        public EzairoReaderWriter16WordBlocksExtraDataStartBit12(ConnectionAgent connectionAgent, CommandHistory commandHistory, int baseReadCommand, int baseWriteCommand)
        {
            ReaderWriter = new EzairoReaderWriter16WordBlocks(BlockIdStartBit, connectionAgent, commandHistory, baseWriteCommand, baseReadCommand);
        }

        private EzairoReaderWriter16WordBlocks ReaderWriter { get; set; }

        public void Write(int startBlockId, IEnumerable<long> wordsToWrite)
        {
            ReaderWriter.Write(startBlockId, wordsToWrite);
        }

        public IEnumerable<long> Read(int startBlockId, int numBlocks)
        {
            return ReaderWriter.Read(startBlockId, numBlocks);
        }
    }
}
