/*
 * Groups the incoming 20-bit words into blocks of WolverineConstants.Num20BitWordsPerBlock words
 * and repacks each block into byte values with Word20BitToBytes.Pack.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
  internal class Blocker12By20BitToBytes
  {
    public IEnumerable<IEnumerable<long>> ToBlocks(IEnumerable<long> words)
    {
      const int wordBlockSize = WolverineConstants.Num20BitWordsPerBlock;
      return words.Batch(wordBlockSize, Utilities.WordRepacker.Word20BitToBytes.Pack);
    }
  }
}
