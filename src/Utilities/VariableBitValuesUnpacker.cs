using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// See <see cref="VariableBitValuePackerFactory"/> for the layout. Reading past the last word
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    internal class VariableBitValuesUnpacker : IVariableBitValuesUnpacker
    {
        private readonly List<long> words;
        private readonly int bitsPerWord;
        private readonly bool hasHeader;
        private int position;

        public VariableBitValuesUnpacker(IEnumerable<int> data, int bitsPerWord, bool hasHeader, bool isInReverseByteOrder)
        {
            words = data.Select(x => isInReverseByteOrder ? VariableBitValuePackerFactory.ReverseBytes(x, bitsPerWord) : x).ToList();
            this.bitsPerWord = bitsPerWord;
            this.hasHeader = hasHeader;
        }

        public int RetrieveBitsAsValue(int numberOfBits)
        {
            long value = 0;
            for (int i = 0; i < numberOfBits; i++)
            {
                if (RetrieveBit())
                {
                    value |= 1L << (hasHeader ? numberOfBits - 1 - i : i);
                }
            }

            return (int)value;
        }

        public int RetrieveBitsAsSignedValue(int numberOfBits)
        {
            // Shifting the top field bit up to bit 31 and back copies it into the bits above; C# takes
            // the shift count modulo 32, so a width of 0 shifts by nothing and gives 0.
            int shift = 32 - numberOfBits;
            return (RetrieveBitsAsValue(numberOfBits) << shift) >> shift;
        }

        private bool RetrieveBit()
        {
            long word = words[position / bitsPerWord];
            int i = position % bitsPerWord;
            position++;
            return ((word >> (hasHeader ? bitsPerWord - 1 - i : i)) & 1) != 0;
        }
    }
}
