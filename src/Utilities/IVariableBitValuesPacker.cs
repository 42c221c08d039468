using System.Collections.Generic;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Collects values of any bit width into one bit stream and cuts it into words.
    /// </summary>
    public interface IVariableBitValuesPacker
    {
        /// <summary>
        /// Appends the low numberOfBits bits of value, so a negative value is stored in two's
        /// complement. A width of 0 adds nothing.
        /// </summary>
        void AddValue(int value, int numberOfBits);

        /// <summary>
        /// The bit stream in words of bitsPerWord bits; the last word is padded with zero bits.
        /// </summary>
        IEnumerable<int> GetPackedData(int bitsPerWord = 24);

        IEnumerable<long> GetPackedDataAsLongs(int bitsPerWord);
    }
}
