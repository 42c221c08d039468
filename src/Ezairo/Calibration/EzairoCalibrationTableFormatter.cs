/*
 * Converts between calibration items and the table of 24-bit words stored on the device. Encode
 * writes each item as a format-specifier byte followed by its value bytes. It builds a header of
 * id and size byte pairs, framed by a word-count byte and the 0xFB end marker, and prefixes two
 * zero bytes. It then packs everything little-endian into 24-bit words and ORs the block count
 * into the first word. Decode unpacks the words to bytes, checks that the second byte is zero and
 * that the header ends with 0xFB, then walks the id/size pairs to slice out each item's bytes,
 * with both directions dispatching on the format specifier through paired converter dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.Calibration
{
    internal static class EzairoCalibrationTableFormatter
    {
        /// <summary>
        /// Data types of the format specifier; a gain schedule is an evenly spaced response of
        /// positive values (0x01).
        /// </summary>
        public const int FormatSpecifierEvenlySpacedPoints = CalibrationDataTypeIdsScheme2.DataTypeEvenlySpacedFrequencyResponse;
        public const int FormatSpecifier16BitValue = CalibrationDataTypeIdsScheme2.DataType16BitValue;
        public const int FormatSpecifierGainSchedule = CalibrationDataTypeIdsScheme2.DataTypeEvenlySpacedFrequencyResponse | CalibrationDataTypeIdsScheme2.DataModifierPositive;

        /// <summary>
        /// These turn raw byte and 16-bit values back into signed decimals when decoding the signed
        /// formats 0 and 64.
        /// </summary>
        private static readonly FixedPointType S7F0 = new FixedPointType(true, 7, 0);
        private static readonly FixedPointType S15F0 = new FixedPointType(true, 15, 0);

        /// <summary>
        /// Encoders keyed by format specifier: 0 and 64 keep the sign, while 1, 2, 65 and 66 write
        /// magnitudes only because the sign is implied by the specifier. Example: -5 with specifier
        /// 66 is written as bytes 5, 0.
        /// </summary>
        private static readonly Dictionary<int, Func<IEnumerable<decimal>, IEnumerable<byte>>> CalValuesToBytesConverters =
            new Dictionary<int, Func<IEnumerable<decimal>, IEnumerable<byte>>>
            {
                { 0, ConvertEvenlySpacedSignedToBytes},
                { 1, ConvertEvenlySpacedAbsoluteToBytes},
                { 2, ConvertEvenlySpacedAbsoluteToBytes},
                { 64, Convert16BitValueSignedToBytes},
                { 65, Convert16BitValueAbsoluteToBytes},
                { 66, Convert16BitValueAbsoluteToBytes},

            };
        /// <summary>
        /// Decoders keyed by the same specifiers: 2 and 66 negate the stored magnitude, so -5
        /// written with 66 reads back as -5, while 1 and 65 return the magnitude as is.
        /// </summary>
        private static readonly Dictionary<int, Func<IList<byte>, IEnumerable<decimal>>> BytesToCalValuesConverters =
            new Dictionary<int, Func<IList<byte>, IEnumerable<decimal>>>
            {
                { 0, ConvertBytesToEvenlySpacedSigned},
                { 1, ConvertBytesToEvenlySpacedPositive},
                { 2, ConvertBytesToEvenlySpacedNegative},
                { 64, ConvertBytesTo16BitValueSigned },
                { 65, ConvertBytesTo16BitValuePositive },
                { 66, ConvertBytesTo16BitValueNegative },
            };

        public static IEnumerable<long> Encode(IEnumerable<CalibrationScheme2Item> calibrationItems)
        {
            var totalCalValsBytes = new List<byte>();
            var calTableHeaderBytes = new List<byte>();

            foreach (var calItem in calibrationItems)
            {
                // Cast to a byte because the header holds one byte per id.
                var calId = (byte) calItem.CalibrationId;

                // Each item's data starts with its format specifier, so the size recorded in the
                // header counts that byte plus the value bytes; a 16-bit item therefore has size
                // 3.
                var curCalBytes = new List<byte>{(byte) calItem.FormatSpecifier};

                if (!ValuesToBytesConverterExists(calItem.FormatSpecifier))
                {
                    throw new InvalidOperationException($"Could not Write Calibration. Unsupported FormatSpecifier '{calItem.FormatSpecifier}'");
                }
                curCalBytes.AddRange(ConvertCalValuesToBytes(calItem.FormatSpecifier, calItem.Values));

                calTableHeaderBytes.Add(calId);
                calTableHeaderBytes.Add((byte)curCalBytes.Count);

                totalCalValsBytes.AddRange(curCalBytes);
            }

            // Put a 0 at the beginning to indicate the beginning of the header
            calTableHeaderBytes.Insert(0, 0);

            // Put the EndOfHeader byte at the end
            calTableHeaderBytes.Add(0xFB);


            // Calculate and insert the number of words in the entire table (excluding the size word)
            calTableHeaderBytes[0] = (byte)(calTableHeaderBytes.Count / 2);
            // Header count example: two items give 0, id, size, id, size, 0xFB, which is six
            // bytes, so the first byte becomes 3. Both inserts go at index 0, so the final order
            // is version, dummy, word count, and these two bytes are not counted.
            calTableHeaderBytes.Insert(0, 0); // dummy byte
            calTableHeaderBytes.Insert(0, 0); // version number

            // Combine everything into 24 bit words
            var allBytes = calTableHeaderBytes.Concat(totalCalValsBytes);

            // Value bytes follow the header directly with no alignment, and the last word is
            // zero-padded.
            var words = ConvertBytesTo24BitWords(allBytes);

            // Calc Number of Blocks and insert that into the first word
            var numBlocks = EzairoCommonMethods.CalcNumberOfBlocksNeededForNumberOfWords(words.Count);
            // The block count is ORed into the low bits of the first word, which Encode left zero.
            words[0] |= numBlocks;

            return words;
        }


        public static IEnumerable<CalibrationScheme2Item> Decode(IEnumerable<long> calibrationTableWords)
        {
            // Padding added by Encode comes back as trailing zero bytes; they sit after the last
            // item and are never read, because only the header sizes drive slicing.
            var calBytes = Convert24BitWordsToBytes(calibrationTableWords).ToArray();

            // Version Number should be the second byte
            var versionNumber = calBytes[1];
            if (versionNumber != 0)
            {
                throw new InvalidOperationException($"Invalid Calibration data. Version '{versionNumber}' is unsupported");
            }

            // Skip past the first two bytes
            var curCalBytes = calBytes.Skip(2).ToArray();

            // next byte will be the number of header words;
            var numHeaderWords = curCalBytes[0];
            // each word has 2 bytes
            var numHeaderBytes = numHeaderWords*2;

            // numHeaderBytes covers the word-count byte, every id/size pair and 0xFB, so the value
            // bytes start right after it. Example: a count of 3 means six header bytes and two
            // items.
            var headerBytes = curCalBytes.Take(numHeaderBytes).ToArray();
            var calValsBytes = curCalBytes.Skip(numHeaderBytes).ToList();

            if (headerBytes.Last() != 0xFB)
            {
                throw new InvalidOperationException($"Invalid Calibration data. End of Header not encountered");
            }

            var calibrationItems = new List<CalibrationScheme2Item>();

            var nextCalValStartPos = 0;

            // start at pos 1 because we don't care about the number of header words;
            // go up to header minus 1 because the last byte is FB which indicates the end;
            // step by 2 because every cal item has an id byte followed by a size byte
            for (var i = 1; i < numHeaderBytes - 1; i += 2)
            {
                var calId = headerBytes[i];
                var calItemSize = headerBytes[i + 1];

                // Items are laid out back to back in header order, so each start is the running
                // sum of the earlier sizes; GetRange throws ArgumentException if a size runs past
                // the available data.
                var calValBytes = calValsBytes.GetRange(nextCalValStartPos, calItemSize);
                nextCalValStartPos += calItemSize;

                if (calItemSize < 1)
                {
                    throw new InvalidOperationException($"Invalid Calibration data. Calibration Id '{calId}' has data size of zero");
                }

                // The first byte of each item is its format specifier, and the rest are the value
                // bytes passed to the decoder.
                var formatSpecifier = calValBytes.First();
                var valueBytes = calValBytes.Skip(1).ToList();

                if (!BytesToValuesConverterExists(formatSpecifier))
                {
                    throw new InvalidOperationException($"Could not Read Calibration. Unsupported FormatSpecifier '{formatSpecifier}'");
                }
                var calVals = ConvertBytesToCalValues(formatSpecifier, valueBytes);

                var calibrationItem = new CalibrationScheme2Item(calId, formatSpecifier, calVals);

                calibrationItems.Add(calibrationItem);
            }

            return calibrationItems;
        }


        private static bool ValuesToBytesConverterExists(int formatSpecifier)
        {
            return CalValuesToBytesConverters.ContainsKey(formatSpecifier);
        }

        private static bool BytesToValuesConverterExists(int formatSpecifier)
        {
            return CalValuesToBytesConverters.ContainsKey(formatSpecifier);
        }

        private static IEnumerable<byte> ConvertCalValuesToBytes(int formatSpecifier, IEnumerable<decimal> calData)
        {
            return CalValuesToBytesConverters[formatSpecifier](calData);
        }

        private static IEnumerable<decimal> ConvertBytesToCalValues(int formatSpecifier, IList<byte> bytes)
        {
            return BytesToCalValuesConverters[formatSpecifier](bytes);
        }

        private static IEnumerable<byte> ConvertEvenlySpacedToBytes(IEnumerable<decimal> calValues, Func<decimal, byte> frequencyResponseSelector)
        {
            // The first value is a slope stored as two little-endian bytes, and each remaining
            // value becomes one byte. Example: slope 300 with signed values 3 and -2 gives 0x2C,
            // 0x01, 0x03, 0xFE.
            var slope = calValues.First();
            var restOfValues = calValues.Skip(1);

            var bytes = new List<byte> { (byte)((int)slope & 0xFF), (byte)(((int)slope & 0xFF00) >> 8) };
            bytes.AddRange(restOfValues.Select(frequencyResponseSelector));
            return bytes;
        }
        private static IEnumerable<byte> ConvertEvenlySpacedSignedToBytes(IEnumerable<decimal> calValues)
        {
            return ConvertEvenlySpacedToBytes(calValues, x => (byte)((int)x & 0xFF));
        }
        private static IEnumerable<byte> ConvertEvenlySpacedAbsoluteToBytes(IEnumerable<decimal> calValues)
        {
            // Drops the sign of each response value; the slope is written as given.
            return ConvertEvenlySpacedToBytes(calValues, x => (byte)(Math.Abs((int)x) & 0xFF));
        }

        private static IEnumerable<byte> Convert16BitValueSignedToBytes(IEnumerable<decimal> calValues)
        {
            var value = (int) calValues.First();
            // Keeps the low 16 bits in little-endian order; -1 becomes 0xFF, 0xFF.
            return new[] { (byte)(value & 0xFF), (byte)((value & 0xFF00) >> 8) };
        }
        private static IEnumerable<byte> Convert16BitValueAbsoluteToBytes(IEnumerable<decimal> calValues)
        {
            var value = Math.Abs((int)calValues.First());
            return new[] { (byte)(value & 0xFF), (byte)((value & 0xFF00) >> 8) };
        }

        private static int Extract16BitValue(IList<byte> bytes)
        {
            // Reads the first two bytes as an unsigned little-endian value from 0 to 65535; the
            // slope of evenly spaced data is read this way with no sign handling.
            return bytes[0] | (bytes[1] << 8);
        }

        private static IEnumerable<decimal> ConvertBytesToEvenlySpaced(IList<byte> bytes, Func<byte, decimal> frequencyResponseSelector)
        {
            var decimals = new List<decimal>();

            var slope = Extract16BitValue(bytes);
            decimals.Add(slope);

            var restOfBytes = bytes.Skip(2);
            // Every byte after the slope becomes one response value, so an item's value count
            // after the slope is its header size minus three (the specifier and two slope bytes).
            decimals.AddRange(restOfBytes.Select(frequencyResponseSelector));

            return decimals;
        }
        private static IEnumerable<decimal> ConvertBytesToEvenlySpacedSigned(IList<byte> bytes)
        {
            // Response bytes go through S7F0, so bytes written from negative values decode as
            // signed rather than as 0 to 255.
            return ConvertBytesToEvenlySpaced(bytes, x => S7F0.FixedPointToDecimal(x));
        }
        private static IEnumerable<decimal> ConvertBytesToEvenlySpacedPositive(IList<byte> bytes)
        {
            return ConvertBytesToEvenlySpaced(bytes, x => x);
        }
        private static IEnumerable<decimal> ConvertBytesToEvenlySpacedNegative(IList<byte> bytes)
        {
            // Stored magnitudes are negated, mirroring the absolute encoding used for specifier 2.
            return ConvertBytesToEvenlySpaced(bytes, x => (decimal)x * -1);
        }

        private static IEnumerable<decimal> ConvertBytesTo16BitValueSigned(IList<byte> bytes)
        {
            var valueAsInt = Extract16BitValue(bytes);
            return new[] { S15F0.FixedPointToDecimal(valueAsInt) };
        }
        private static IEnumerable<decimal> ConvertBytesTo16BitValuePositive(IList<byte> bytes)
        {
            var valueAsInt = Extract16BitValue(bytes);
            return new decimal[] { valueAsInt };
        }
        private static IEnumerable<decimal> ConvertBytesTo16BitValueNegative(IList<byte> bytes)
        {
            var valueAsInt = Extract16BitValue(bytes);
            return new decimal[] { valueAsInt * -1 };
        }

        private static List<long> ConvertBytesTo24BitWords(IEnumerable<byte> bytes)
        {
            var bytesList = bytes.ToList();
            // Pads with zero bytes to a multiple of three so the last word is complete; for
            // example, 7 bytes become 9, giving three words.
            while (bytesList.Count%3 != 0)
            {
                bytesList.Add(0);
            }

            var longs = new List<long>();
            for (var i = 0; i < bytesList.Count; i += 3)
            {
                var b0 = bytesList[i];
                var b1 = bytesList[i + 1];
                var b2 = bytesList[i + 2];

                // Little-endian packing: bytes 0x01, 0x02, 0x03 form 0x030201.
                longs.Add(b0 | (b1 << 8) | (b2 << 16));
            }
            return longs;
        }

        private static IEnumerable<byte> Convert24BitWordsToBytes(IEnumerable<long> words)
        {
            var list = new List<byte>();
            foreach (var word in words)
            {
                // Reverses ConvertBytesTo24BitWords three bytes per word; any bits above bit 23 in
                // a word are discarded.
                list.Add((byte) (word & 0xFF));
                list.Add((byte)((word & 0xFF00) >> 8));
                list.Add((byte)((word & 0xFF0000) >> 16));
            }
            return list;
        }
    }
}
