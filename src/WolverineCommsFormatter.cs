using System.Collections.Generic;
using System.Linq;
namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Frames a command as a three-byte header followed by the data values, each cut to one byte.
    /// </summary>
    internal class WolverineCommsFormatter
    {
        #region Constants
        /// <summary>
        /// Preamble is always 3 bytes followed by 32 bytes of data.
        /// </summary>
        private const int PreambleSizeBytes = 3;

        private const int PreambleShortCommandOffset = 0x10;
        private const int PreambleLongCommandOffset = 0x30;
        #endregion

        public static IEnumerable<byte> Encode(long commandId, IEnumerable<long> data)
        {
            var result = new List<byte>();
            result.AddRange(GeneratePreamble(commandId, data));
            result.AddRange(GetAsBytes(data));

            return result;
        }

        public static IEnumerable<long> Decode(IEnumerable<byte> data)
        {
            // Drops the header and widens each remaining byte to a long, so values above 255 never
            // come back.
            return data.Skip(PreambleSizeBytes).Select(x => (long)x);
        }

        #region Private Methods
        /// <summary>
        /// Builds the preamble for a command.
        /// The offset is 0x10 for a command without data and 0x30 for a command with data.
        /// </summary>
        public static IEnumerable<byte> GeneratePreamble(long commandId, IEnumerable<long> data)
        {
            // An empty data sequence selects the short offset; anything else, the long one. Data
            // is enumerated twice, here and when encoding.
            int offset = !data.Any() ? PreambleShortCommandOffset : PreambleLongCommandOffset;
            return GeneratePreambleWithOffset(commandId, offset);
        }

        /// <summary>
        /// Preamble bytes: [low nibble of the command - 9 + offset, second byte of the command,
        /// second nibble of the command (in place) + 11]
        /// </summary>
        private static IEnumerable<byte> GeneratePreambleWithOffset(long commandId, int offset)
        {
            // Example: command 0x1234 with data gives 4 - 9 + 0x30 = 0x2B, then 0x12, then 0x30 +
            // 11 = 0x3B. Casts keep only the low 8 bits.
            var result = new[]
                             {
                                        (byte)((commandId & 0x0F) -9 + offset),
                                        (byte)((commandId / 256) & 0xFF),
                                        (byte)((commandId & 0xF0) + 11)
                             };

            return result;
        }

        private static IEnumerable<byte> GetAsBytes(IEnumerable<long> data)
        {
            // Only the low byte of each value is kept; 0x1FF is sent as 0xFF.
            var dataAsBytes = data.Select(x => (byte)x);
            return dataAsBytes;
        }
        #endregion
    }
}
