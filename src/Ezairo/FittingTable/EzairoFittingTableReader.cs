/*
 * Reads the encoded fitting table from the device and decodes it into items. The first word is
 * read alone because its low byte gives the total word count, and that count decides how many
 * words are read after it.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.FittingTable
{
    internal class EzairoFittingTableReader : FittingTableReader
    {
        public EzairoFittingTableReader(int maxNumFittingTableBlocks) : base(maxNumFittingTableBlocks)
        {
        }

        public override IEnumerable<FittingTableItem> ReadFittingTable(EulearActionParams eulearActionParams)
        {
            return FittingTableFormatter.Decode(ReadFittingTableWords(eulearActionParams));
        }

        private IEnumerable<int> ReadFittingTableWords(EulearActionParams eulearActionParams)
        {
            var readerWriter = EzairoFittingTableCommon.CreateBlockReaderWriter(eulearActionParams);

            long[] firstReadData = readerWriter.Read(0, 1).ToArray();

            // The count includes the first word. For example, a first word of 0x0134 gives 0x34 =
            // 52 words, so 51 more are read starting at offset 1. The count is checked against the
            // limit before any further read.
            int totalNumberOfWords = (int)(firstReadData[0] & 0xFF);
            ThrowIfExceedsMaxBlockCount(totalNumberOfWords);

            var ret = new List<long>();
            ret.AddRange(firstReadData);

            var remainingWords = readerWriter.Read(1, totalNumberOfWords - 1);
            ret.AddRange(remainingWords);

            // The words are kept as long while they are gathered and narrowed to int only for the
            // formatter.
            return ret.Select(x => (int)x);
        }
    }
}
