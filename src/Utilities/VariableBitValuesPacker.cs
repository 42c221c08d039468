/*
 * Collects values as one list of bits and then cuts that list into words. AddValue appends a
 * value's low numberOfBits bits, most significant first with the header flag and least significant
 * first without it. GetPackedDataAsLongs reads every bit added so far, places stream bit i at the
 * head of its word or at bit 0, and byte-swaps each word when reverse order is set. Bits are never
 * cleared, so packing again after more AddValue calls repacks everything.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// See <see cref="VariableBitValuePackerFactory"/> for the layout.
    /// </summary>
    internal class VariableBitValuesPacker : IVariableBitValuesPacker
    {
        private readonly List<bool> bits = new List<bool>();
        private readonly bool hasHeader;
        private readonly bool isInReverseByteOrder;

        public VariableBitValuesPacker(bool hasHeader, bool isInReverseByteOrder)
        {
            this.hasHeader = hasHeader;
            this.isInReverseByteOrder = isInReverseByteOrder;
        }

        public void AddValue(int value, int numberOfBits)
        {
            for (int i = 0; i < numberOfBits; i++)
            {
                // Example: value 5 in 3 bits gives the bits 1, 0, 1 with the header flag, and 1,
                // 0, 1 read from bit 0 upward without it.
                int bit = hasHeader ? numberOfBits - 1 - i : i;
                bits.Add((((long)value >> bit) & 1) != 0);
            }
        }

        public IEnumerable<int> GetPackedData(int bitsPerWord = 24)
        {
            return GetPackedDataAsLongs(bitsPerWord).Select(x => (int)x).ToList();
        }

        public IEnumerable<long> GetPackedDataAsLongs(int bitsPerWord)
        {
            var words = new List<long>();
            for (int start = 0; start < bits.Count; start += bitsPerWord)
            {
                long word = 0;
                // The last word stops where the bits run out and its remaining positions stay
                // zero. Example: 30 bits at 24 per word give two words, the second holding 6 bits.
                for (int i = 0; i < bitsPerWord && start + i < bits.Count; i++)
                {
                    if (bits[start + i])
                    {
                        word |= 1L << (hasHeader ? bitsPerWord - 1 - i : i);
                    }
                }

                words.Add(isInReverseByteOrder ? VariableBitValuePackerFactory.ReverseBytes(word, bitsPerWord) : word);
            }

            return words;
        }
    }
}
