/*
 * Block sizes for Wolverine word packing. Twelve 20-bit words make 240 bits, or 30 bytes, and
 * sixteen 16-bit words make 256 bits, or 32 bytes, so both block kinds fill whole bytes.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal static class WolverineConstants
    {
        public const int NumBits16 = 16;
        public const int NumBits20 = 20;
        public const int Num20BitWordsPerBlock = 12;
        public const int Num16BitWordsPerBlock = 16;
        public const int NumBytesPer20BitWordBlock = 30;
        public const int NumBytesPer16BitWordBlock = 32;
    }
}
