/*
 * Reads the device's fitting table from program RAM and decodes it into fitting-table items. The
 * first block is read alone because the low byte of its first word gives the total block count.
 * That count is checked against the configured maximum, and the remaining blocks are then read
 * starting at block 2. The shared helper class holds the read and write base commands, so every
 * reader and writer built from it uses the same commands and logs to the ProgramRAM command
 * history.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine.FittingTable
{
    internal static class WolverineFittingTableCommon
    {
        /// <summary>
        /// Base command used for reads. It is paired with WriteBaseCommand in each block
        /// reader/writer built below.
        /// </summary>
        public const int ReadBaseCommand = 0x2c;
        /// <summary>
        /// Eight bits w/ Least Significant bit zero
        /// </summary>
        public const int WriteBaseCommand = 0x1c;

        /// <summary>
        /// Builds a block reader/writer that logs every transfer to the ProgramRAM history. Read
        /// and write use the same history, so both directions appear together in it.
        /// </summary>
        public static WolverineReaderWriter32ByteBlocksExtraDataStartBit8 CreateBlockReaderWriter(ConnectionAgent connectionAgent, CommandHistories commandHistories)
        {
            return new WolverineReaderWriter32ByteBlocksExtraDataStartBit8(connectionAgent, commandHistories[CommandHistoryIds.ProgramRAM], ReadBaseCommand, WriteBaseCommand);
        }
    }


    internal class WolverineFittingTableReader : FittingTableReader
    {
        public WolverineFittingTableReader(int maxFittingTableBlocks) : base(maxFittingTableBlocks)
        {
        }

        /// <summary>
        /// The words are all read before decoding starts. The formatter therefore sees one
        /// contiguous list, with the header block first.
        /// </summary>
        public override IEnumerable<FittingTableItem> ReadFittingTable(EulearActionParams eulearActionParams)
        {
            return FittingTableFormatter.Decode(ReadAllFittingTableWords(eulearActionParams));
        }

        private IEnumerable<int> ReadAllFittingTableWords(EulearActionParams eulearActionParams)
        {
            List<int> allFittingTableWords = new List<int>();

            // Block 1 is read on its own because its first word holds the total block count that
            // sizes the next read.
            allFittingTableWords.AddRange(ReadFittingTableBlocks(eulearActionParams, 1, 1));

            // Only the low byte counts, and it includes block 1. For example, a low byte of 0x05
            // means five blocks in all, so four more are read starting at block 2.
            int totalFittingTableWords = allFittingTableWords[0] & 0xFF;
            // The count is checked before any further reads. An oversized header therefore stops
            // the read before more blocks are requested.
            ThrowIfExceedsMaxBlockCount(totalFittingTableWords);

            allFittingTableWords.AddRange(ReadFittingTableBlocks(eulearActionParams, 2, totalFittingTableWords - 1));

            return allFittingTableWords;
        }

        private static IEnumerable<int> ReadFittingTableBlocks(EulearActionParams eulearActionParams, int startBlock, int numberOfBlocks)
        {
            IEnumerable<long> rawReadWords = CreateBlockReaderWriter(eulearActionParams).Read(startBlock, numberOfBlocks);

            // Converts the raw transport words into the word stream the formatter expects,
            // narrowed to int.
            return Word16BitToBytesLittleEndian.Unpack(rawReadWords).Select(x => (int)x);
        }

        private static WolverineReaderWriter32ByteBlocksExtraDataStartBit8 CreateBlockReaderWriter(EulearActionParams eulearActionParams)
        {
            return WolverineFittingTableCommon.CreateBlockReaderWriter(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories);
        }
    }
}
