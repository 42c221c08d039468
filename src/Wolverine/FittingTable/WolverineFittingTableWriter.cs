/*
 * Writes a fitting table to the device. The items are encoded to integer words, the words are
 * counted into 16-word blocks against the block limit, and then they are packed as 16-bit
 * little-endian bytes. The packed data is sent through a block reader/writer built from the
 * action's connection agent and command histories.
 */
using TorreVik.Eulear.EulearApi.Wolverine;
using TorreVik.Eulear.Utilities;
using WordRepacker = TorreVik.Eulear.Utilities.WordRepacker;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine.FittingTable
{
    internal class WolverineFittingTableWriter : FittingTableWriter
    {
        public WolverineFittingTableWriter(int maxFittingTableBlocks) : base(maxFittingTableBlocks)
        {
        }

        public override void WriteFittingTable(IEnumerable<FittingTableItem> fittingTableItems, EulearActionParams eulearActionParams)
        {
            var fittingTableWords = FittingTableFormatter.Encode(fittingTableItems);
            WriteFittingTableWords(fittingTableWords, eulearActionParams);
        }

        private void WriteFittingTableWords(IEnumerable<int> fittingTableWords, EulearActionParams eulearActionParams)
        {
            // The encoder's result is reused when it is already a list, so the encoding is not run
            // a second time for counting and packing.
            IList<int> words = fittingTableWords as IList<int> ?? fittingTableWords.ToList();
            // This is ceiling division: 33 words need (33 + 15) / 16 = 3 blocks. The limit is
            // checked before anything is packed or sent.
            var blockCount = (words.Count + 16 - 1) / 16;
            ThrowIfExceedsMaxBlockCount(blockCount);
            var packedBlocks = WordRepacker.Word16BitToBytesLittleEndian.Pack(words.Select(x => (long)x));
            WolverineFittingTableCommon.CreateBlockReaderWriter(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories).Send(1, packedBlocks);
        }
    }
}
