/*
 * Frames commands for the Ezairo link and unpacks the replies. Each word travels as three bytes,
 * low byte first. Every frame ends with a checksum byte: the low 8 bits of the byte sum, inverted.
 * Encode puts a count of data words in front of the frame, while Decode expects a frame of whole
 * three-byte words plus the checksum, with no count byte.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    static internal class EzairoCommsFormatter
    {
        /// <summary>
        /// Example: command 0x000001 with one data word 0x000203 gives count byte 01, then bytes 01
        /// 00 00 03 02 00. The byte sum is 7, so the checksum is 0xF8. The count excludes the
        /// command word, and bits above 24 are dropped.
        /// </summary>
        public static IEnumerable<byte> Encode(long commandId, IEnumerable<long> data)
        {
            var commandDataList = new List<long> { commandId };
            commandDataList.AddRange(data);
            var convertToByteList = ConvertToByteList(commandDataList);
            var encodedCommandList = new List<byte> { (byte)data.Count() };
            encodedCommandList.AddRange(convertToByteList);
            encodedCommandList.Add(CalculateChecksum(encodedCommandList));
            return encodedCommandList;
        }

        /// <summary>
        /// A frame of two bytes or fewer, a checksum mismatch, or a payload that is not a whole
        /// number of three-byte words all yield an empty list rather than an exception.
        /// </summary>
        public static IEnumerable<long> Decode(IEnumerable<byte> data)
        {
            var result = new List<long>();
            if (data.Count() > 2)
            {
                var dataWithoutChecksum = data.Take(data.Count() - 1);
                if (CalculateChecksum(dataWithoutChecksum) == data.Last())
                {
                    result = ConvertToWords(dataWithoutChecksum).ToList();
                }
            }
            return result;
        }

        private static byte CalculateChecksum(IEnumerable<byte> data)
        {
            return (byte)((data.Sum(x => x) & 0xff) ^ 0xff);
        }

        private static void AddWordAsBytes(long toAdd, ICollection<byte> data)
        {
            data.Add((byte)(toAdd & 0xff));
            data.Add((byte)((toAdd >> 8) & 0xff));
            data.Add((byte)((toAdd >> 16) & 0xff));
        }

        private static IEnumerable<byte> ConvertToByteList(IEnumerable<long> toConvert)
        {
            var data = new List<byte>();
            foreach (var word in toConvert)
            {
                AddWordAsBytes(word, data);
            }
            return data;
        }

        private static IEnumerable<long> ConvertToWords(IEnumerable<byte> toConvert)
        {
            var words = new List<long>();
            var list = toConvert.ToList();
            if (list.Count > 0 && list.Count % 3 == 0)
            {
                for (var i = 0; i < list.Count; i += 3)
                {
                    words.Add(list[i] | list[i + 1] << 8 | list[i + 2] << 16);
                }
            }
            return words;
        }
    }
}
