using System.Collections.Generic;

namespace TorreVik.Eulear.Utilities.WordRepacker
{
    /// <summary>
    /// 16-bit words to and from bytes, low byte first.
    /// </summary>
    public static class Word16BitToBytesLittleEndian
    {
        public static IEnumerable<long> Pack(IEnumerable<long> words)
        {
            return BitStreamRepacker.Repack(words, 16, 8, true);
        }

        /// <summary>
        /// An odd last byte is dropped.
        /// </summary>
        public static IEnumerable<long> Unpack(IEnumerable<long> bytes)
        {
            return BitStreamRepacker.Repack(bytes, 8, 16, false);
        }
    }
}
