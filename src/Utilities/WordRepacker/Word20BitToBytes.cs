using System.Collections.Generic;

namespace TorreVik.Eulear.Utilities.WordRepacker
{
    /// <summary>
    /// 20-bit words to and from bytes, little-endian: two words fill five bytes, so 12 words give
    /// 30 bytes.
    /// </summary>
    public static class Word20BitToBytes
    {
        /// <summary>
        /// Each word is cut to its low 20 bits; an odd last word takes three bytes, the last one
        /// half padding.
        /// </summary>
        public static IEnumerable<long> Pack(IEnumerable<long> words)
        {
            return BitStreamRepacker.Repack(words, 20, 8, true);
        }

        /// <summary>
        /// Gives unsigned 20-bit words; bits left over after the last whole word are dropped, so
        /// 3 bytes give one word.
        /// </summary>
        public static IEnumerable<long> Unpack(IEnumerable<long> bytes)
        {
            return BitStreamRepacker.Repack(bytes, 8, 20, false);
        }
    }
}
