/*
 * Splits a word sequence into blocks of 24 words and repacks each block with
 * WordTop10BitToBytes.Pack, giving one byte-value sequence per block.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
  internal class Blocker24ByTop10BitsToBytes
  {
    public IEnumerable<IEnumerable<long>> ToBlocks(IEnumerable<long> words)
    {
      const int wordBlockSize = 24;
      return words.Batch(wordBlockSize, Utilities.WordRepacker.WordTop10BitToBytes.Pack);
    }
  }
}
