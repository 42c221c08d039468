using System.Collections.Generic;

namespace TorreVik.Eulear.Utilities.WordRepacker
{
    /// <summary>
    /// The low 10 bits of each word to bytes, little-endian: four words fill five bytes, so 24
    /// words give 30 bytes.
    /// </summary>
    public static class Word10BitToBytes
    {
        public static IEnumerable<long> Pack(IEnumerable<long> words)
        {
            return BitStreamRepacker.Repack(words, 10, 8, true);
        }
    }
}
