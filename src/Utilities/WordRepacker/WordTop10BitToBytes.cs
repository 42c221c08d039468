using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities.WordRepacker
{
    /// <summary>
    /// The top 10 bits (bits 10 to 19) of each 20-bit word to bytes, packed as Word10BitToBytes
    /// packs them.
    /// </summary>
    public static class WordTop10BitToBytes
    {
        public static IEnumerable<long> Pack(IEnumerable<long> words)
        {
            return Word10BitToBytes.Pack(words.Select(x => x >> 10));
        }
    }
}
