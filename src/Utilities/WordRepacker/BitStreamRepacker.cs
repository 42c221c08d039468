using System.Collections.Generic;

namespace TorreVik.Eulear.Utilities.WordRepacker
{
    /// <summary>
    /// Shared by the word repackers: one little-endian bit stream, first value at bit 0.
    /// </summary>
    internal static class BitStreamRepacker
    {
        /// <summary>
        /// Cuts each value to bitsIn bits, joins them least significant bit first and cuts the
        /// stream into pieces of bitsOut bits. A shorter last piece is kept, zero-padded, only when
        /// keepShortLastPiece is set. Example: 20-bit words 0x12345, 0xABCDE to bytes give 0x45,
        /// 0x23, 0xE1, 0xCD, 0xAB.
        /// </summary>
        public static IEnumerable<long> Repack(IEnumerable<long> values, int bitsIn, int bitsOut, bool keepShortLastPiece)
        {
            var result = new List<long>();
            long buffer = 0;
            int bitsInBuffer = 0;
            foreach (long value in values)
            {
                buffer |= (value & ((1L << bitsIn) - 1)) << bitsInBuffer;
                bitsInBuffer += bitsIn;
                while (bitsInBuffer >= bitsOut)
                {
                    result.Add(buffer & ((1L << bitsOut) - 1));
                    buffer >>= bitsOut;
                    bitsInBuffer -= bitsOut;
                }
            }

            if (keepShortLastPiece && bitsInBuffer > 0)
            {
                result.Add(buffer);
            }

            return result;
        }
    }
}
