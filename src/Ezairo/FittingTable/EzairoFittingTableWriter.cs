/*
 * Encodes fitting table items into words and writes them to the device in a single write starting
 * at offset 0. The size is checked against the block limit before the writer is created, so an
 * oversized table sends nothing.
 */
using TorreVik.Eulear.EulearApi.History;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.FittingTable
{
    internal class EzairoFittingTableWriter : FittingTableWriter
    {
        public EzairoFittingTableWriter(int maxFittingTableBlocks) : base(maxFittingTableBlocks)
        {
        }

        public override void WriteFittingTable(IEnumerable<FittingTableItem> fittingTableItems, EulearActionParams eulearActionParams)
        {
            var encodedFittingTable = FittingTableFormatter.Encode(fittingTableItems);

            WriteFittingTableWords(encodedFittingTable, eulearActionParams);
        }

        private void WriteFittingTableWords(IEnumerable<int> fittingTableWords, EulearActionParams eulearActionParams)
        {
            long[] encodedBlockArray = fittingTableWords.Select(x => (long)x).ToArray();
            
            // This is ceiling division into 16-word blocks. For example, 33 words gives (33 + 15)
            // / 16 = 3 blocks, and 32 words gives 2.
            int numberOfBlocks = (encodedBlockArray.Length + 16 - 1) / 16;
            ThrowIfExceedsMaxBlockCount(numberOfBlocks);

            var writer = EzairoFittingTableCommon.CreateBlockReaderWriter(eulearActionParams);
            // The whole array goes out in one call from offset 0, and splitting it into blocks is
            // left to the reader/writer.
            writer.Write(0, encodedBlockArray);
        }
    }
}
