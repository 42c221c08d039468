namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Reads values back from packed words, in the order and widths they were added.
    /// </summary>
    public interface IVariableBitValuesUnpacker
    {
        /// <summary>
        /// The next numberOfBits bits as an unsigned value.
        /// </summary>
        int RetrieveBitsAsValue(int numberOfBits);

        /// <summary>
        /// The next numberOfBits bits as a two's complement value, e.g. 6 bits 111110 give -2.
        /// </summary>
        int RetrieveBitsAsSignedValue(int numberOfBits);
    }
}
