using System.Collections.Generic;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Creates matching packers and unpackers. Words written by a packer read back only through an
    /// unpacker of a factory with the same byte order, the same header flag and the same word size.
    /// The header flag adds no bits: with it, the stream starts at the head (most significant bit)
    /// of each word and every value goes most significant bit first; without it, the stream starts
    /// at bit 0 and every value goes least significant bit first. Either way the words hold only
    /// the values and the zero padding at the end of the last word.
    /// </summary>
    public class VariableBitValuePackerFactory
    {
        /// <param name="isInReverseByteOrder">
        /// When true, the bytes of every packed word are swapped end for end after packing, so the
        /// byte holding the start of the stream moves to the other end of the word.
        /// </param>
        public VariableBitValuePackerFactory(bool isInReverseByteOrder)
        {
            IsInReverseByteOrder = isInReverseByteOrder;
        }

        /// <summary>
        /// Bytes in their packed order; used for the words sent to and read from the DSP.
        /// </summary>
        public static VariableBitValuePackerFactory LegacyInstance { get; } = new VariableBitValuePackerFactory(false);

        private bool IsInReverseByteOrder { get; }

        public IVariableBitValuesPacker GetPacker(bool addHeader = true)
        {
            return new VariableBitValuesPacker(addHeader, IsInReverseByteOrder);
        }

        public IVariableBitValuesUnpacker GetUnpacker(IEnumerable<int> data, int bitsPerWord = 24, bool hasHeader = true)
        {
            return new VariableBitValuesUnpacker(data, bitsPerWord, hasHeader, IsInReverseByteOrder);
        }

        /// <summary>
        /// Swaps the bytes of a word end for end, e.g. 0x123456 as 24 bits gives 0x563412. Doing it
        /// twice gives the word back.
        /// </summary>
        internal static long ReverseBytes(long word, int bitsPerWord)
        {
            int numberOfBytes = (bitsPerWord + 7) / 8;
            long result = 0;
            for (int i = 0; i < numberOfBytes; i++)
            {
                result |= ((word >> (8 * i)) & 0xFF) << (8 * (numberOfBytes - 1 - i));
            }

            return result;
        }
    }
}
