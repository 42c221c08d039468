/*
 * Sizes of the 24-bit word and 16-word block format shared by the Ezairo classes, plus an output
 * gain constant.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoConstants
    {
        public const int NumBitsPerWord = 24;
        public const int NumBytesPerWord = 3;
        public const int Num24BitDataWordsPerBlock = 16;
        /// <summary>
        /// Equals Num24BitDataWordsPerBlock times NumBytesPerWord (16 * 3); keep the two in step if
        /// either one changes.
        /// </summary>
        public const int NumBytesPerBlock = 48;

        public const decimal PlatformSpecificOutputGain = 72.24m;
    }
}
