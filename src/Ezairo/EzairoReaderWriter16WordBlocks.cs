/*
 * Moves long runs of words to and from the device in blocks of 16 words, with each block addressed
 * by its own command id. The block id is ORed into a base command at a chosen bit position. Every
 * block that is sent or read is also recorded in the given CommandHistory and mirrored between the
 * paired write and read command ids. Without a read command the instance can only write.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using History;
    using Utilities;

    internal class EzairoReaderWriter16WordBlocks
    {
        public EzairoReaderWriter16WordBlocks(int blockIdStartBit, ConnectionAgent connectionAgent, CommandHistory commandHistory, int baseWriteCommand, int? baseReadCommand = null)
        {
            BlockIdStartBit = blockIdStartBit;
            ConnectionAgent = connectionAgent;
            CommandHistory = commandHistory;
            BaseWriteCommand = baseWriteCommand;
            BaseReadCommand = baseReadCommand;
        }

        private int BlockIdStartBit { get; set; }

        private ConnectionAgent ConnectionAgent { get; set; }

        private CommandHistory CommandHistory { get; set; }

        private int? BaseReadCommand { get; set; }

        private int BaseWriteCommand { get; set; }

        /// <summary>
        /// Input is cut into 16-word blocks and the last block is padded with zeros; for example,
        /// 20 words become two blocks, the second holding 4 words and 12 zeros. Empty input sends
        /// nothing.
        /// </summary>
        public void Write(int startBlockId, IEnumerable<long> wordsToWrite)
        {
            var blocksOfWords = wordsToWrite.Batch(16).Select(x => x.PadOrTruncate(16, 0L));

            var blockId = startBlockId;
            foreach (var blockToWrite in blocksOfWords)
            {
                var commandIdToWrite = GenerateBlockCommand(BaseWriteCommand, blockId);
                ConnectionAgent.SendData(commandIdToWrite, blockToWrite, CommandHistory);

                // When a read command exists, the history is told to copy from this block's write
                // id to its read id, so both ids stay paired.
                if (BaseReadCommand != null)
                {
                    var commandIdToRead = GenerateBlockCommand(BaseReadCommand.Value, blockId);
                    CommandHistory.CopyData(commandIdToWrite, commandIdToRead);
                }

                ++blockId;
            }
        }

        /// <summary>
        /// Throws before any traffic if no read command was given. Blocks startBlockId to
        /// startBlockId+numBlocks-1 are read in order, and zero or negative numBlocks returns an
        /// empty list.
        /// </summary>
        public IEnumerable<long> Read(int startBlockId, int numBlocks)
        {
            if (BaseReadCommand == null)
            {
                throw new InvalidOperationException("Only writes are allowed (BaseWriteCommand=" + BaseWriteCommand + ")");
            }

            var allReadWords = new List<long>();

            for (var blockId = startBlockId; blockId < startBlockId + numBlocks; blockId++)
            {
                var commandIdToRead = GenerateBlockCommand(BaseReadCommand.Value, blockId);
                var readForBlock = ConnectionAgent.ReadData(commandIdToRead, 16, CommandHistory).ToList();

                allReadWords.AddRange(readForBlock);

                var commandIdToWrite = GenerateBlockCommand(BaseWriteCommand, blockId);
                // This mirrors the write path: the block just read is copied in the history from
                // the read id to the write id.
                CommandHistory.CopyData(commandIdToRead, commandIdToWrite);
            }

            return allReadWords;
        }

        /// <summary>
        /// For example, base 0x800000 with start bit 12 and block 3 gives 0x803000.
        /// </summary>
        private int GenerateBlockCommand(int baseCommand, int blockId)
        {
            return baseCommand | (blockId << BlockIdStartBit);
        }
    }
}
