/*
 * Converts fitting-table records to and from a flat list of integer words. Encode writes a command
 * word, then a header of record IDs and lengths packed two bytes per word and ended by the 0xFB
 * marker, then every record's data words, padded with zeros to whole 16-word blocks. Decode checks
 * the command word and header, unpacks the header, and cuts the data words back into records by
 * their stored lengths, leaving the trailing padding unread. Both directions rely on the same byte
 * packing in CompressHeader and DecompressHeader, so the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    internal class FittingTableFormatter
    {
        private const int EndOfHeaderMarker = 251; // '0xFB' Algorithms agreed on software that code chosen should be different from all valid record IDs (limit is 250)
        /// <summary>
        /// Zero is used as the temporary value of slots filled in later, as the padding word, and
        /// as the empty upper byte of an odd final header pair.
        /// </summary>
        private const int PlaceholderMarker = 0;
        /// <summary>
        /// Expected in bits 8 to 15 of the command word; Encode writes it through the 0x008000
        /// constant.
        /// </summary>
        private const int Version2 = 128;
        private const int WordsPerBlock = 16;
        /// <summary>
        /// Word 0 is the command word, so the packed header begins at word 1.
        /// </summary>
        private const int CompressedHeaderStartIndex = 1;

        public static IEnumerable<int> Encode(IEnumerable<FittingTableItem> fittingTableItems)
        {
            var headers = new List<int>();
            var data = new List<int>();

            foreach (var fittingTableItem in fittingTableItems)
            {
                int recordId = fittingTableItem.RecordId;
                IEnumerable<int> recordData = fittingTableItem.RecordData;

                // Each record adds its ID and then its length. CompressHeader keeps only the low
                // byte of each, so IDs and lengths above 255 do not survive a round trip.
                headers.Add(recordId);
                headers.Add(recordData.Count());
                data.AddRange(recordData);
            }

            headers.Insert(0, PlaceholderMarker); // insert placeholder num length value
            headers.Add(EndOfHeaderMarker);
            // For n records the header now has 2n+2 entries, so Count/2 is n+1, which is the
            // number of packed words it becomes. This length lands in the low byte of the first
            // packed word, where Decode reads it back. With two records the header is [3, id1, n1,
            // id2, n2, 0xFB].
            headers[0] = headers.Count / 2;

            // Get total required number of Fitting Table words including header and data and formatting bits required
            var result = new List<int> { PlaceholderMarker };
            result.AddRange(CompressHeader(headers));
            result.AddRange(data);
            // Example: one command word, three header words and five data words make 9 words, so
            // 16 - 9 gives 7 padding words and one full block.
            int numWordsToPadBy = result.Count % WordsPerBlock == 0 ? 0 : WordsPerBlock - result.Count % WordsPerBlock;
            result.AddRange(Enumerable.Repeat(PlaceholderMarker, numWordsToPadBy));
            // The low byte holds the block count, which is 1 in the example, giving 0x8001; counts
            // above 255 wrap.
            result[0] = 0x008000 | ((result.Count / WordsPerBlock) & 0x0000FF);

            return result;
        }

        public static IEnumerable<FittingTableItem> Decode(IEnumerable<int> fittingTableWords)
        {
            var fittingTableWordsList = fittingTableWords.ToList();

            // Both checks run before any slicing, so a bad version, a short list or a missing end
            // marker is reported with its own message.
            ThrowIfCommandWordInvalid(fittingTableWordsList);
            ThrowIfHeaderInvalid(fittingTableWordsList);

            int compressedHeaderLength = GetCompressedHeaderLength(fittingTableWordsList);
            List<int> decompressedHeader = DecompressHeader(fittingTableWordsList.GetRange(CompressedHeaderStartIndex, compressedHeaderLength)).ToList();
			decompressedHeader = decompressedHeader.GetRange(1, decompressedHeader.Count - 2); // remove start first length and last 0xFB;
			// Everything after the packed header counts as data, including padding; the loop only
			// consumes the sum of the record lengths.
			var data = fittingTableWordsList.Skip(CompressedHeaderStartIndex + compressedHeaderLength).ToList();
            
            var decodedFittingTable = new List<FittingTableItem>();
            int currentIndex = 0;
            for (int i = 0; i < decompressedHeader.Count; i = i + 2)
            {
                int recordId = decompressedHeader[i];
                int recordDataSize = decompressedHeader[i + 1];
                // Guards GetRange, so a header length larger than the remaining words gives an
                // ArgumentException rather than an index error.
                if (currentIndex + recordDataSize > data.Count)
                {
                    throw new ArgumentException("Invalid fitting table data. Insufficient data");
                }
                List<int> recordData = data.GetRange(currentIndex, recordDataSize);
                decodedFittingTable.Add(new FittingTableItem(recordId, recordData));
                currentIndex = currentIndex + recordDataSize;
            }

            return decodedFittingTable;
        }

        private static void ThrowIfCommandWordInvalid(IList<int> fittingTableWords)
        {
            int commandWord = fittingTableWords[0];
            // Bits 8 to 15 must equal 128: 0x8001 passes, while 0x7F01 fails.
            if ((commandWord & 0x00FF00) >> 8 != Version2)
            {
                throw new ArgumentException("Invalid fitting table data. The version is not supported");
            }
            // The declared block count times 16 must not exceed the number of words supplied;
            // extra words are allowed.
            if (((commandWord & 0x0000FF) * WordsPerBlock) > fittingTableWords.Count)
            {
                throw new ArgumentException("Invalid fitting table data. Insufficient data");
            }
        }

        private static void ThrowIfHeaderInvalid(IList<int> fittingTableWords)
        {
            int compressedHeaderLength = GetCompressedHeaderLength(fittingTableWords);
            // The packed header fills words 1 through length, so its last word sits at index
            // length and must carry 0xFB in its upper byte. The first test keeps that index inside
            // the list.
            if (compressedHeaderLength >= fittingTableWords.Count ||
                (fittingTableWords[compressedHeaderLength] & 0x00FF00) >> 8 != EndOfHeaderMarker)
            {
                throw new ArgumentException("Invalid fitting table data. Invalid header");
            }
        }

        private static int GetCompressedHeaderLength(IList<int> fittingTableWords)
        {
	        return fittingTableWords[1] & 0x0000FF;
        }

        private static IEnumerable<int> CompressHeader(IList<int> toCompress)
        {
            var result = new List<int>();
            for (int i = 0; i < toCompress.Count; i = i + 2)
            {
                int lowerByte = toCompress[i] & 0x00FF;
                // With an odd-length input, the last word gets zero as its upper byte; Encode
                // always passes an even count.
                int upperByte = i == toCompress.Count - 1 ? PlaceholderMarker : toCompress[i + 1] & 0x00FF;
                result.Add((upperByte << 8) | lowerByte);
            }
            return result;
        }

        private static IEnumerable<int> DecompressHeader(IEnumerable<int> compressedHeader)
        {
            var result = new List<int>();
            foreach (int word in compressedHeader)
            {
                int lowerByte = word & 0x00FF;
                // Each word yields two entries, low byte first, so the output is always twice the
                // input length.
                int upperByte = (word & 0xFF00) >> 8;
                result.Add(lowerByte);
                result.Add(upperByte);
            }
            return result;
        }
    }
}
