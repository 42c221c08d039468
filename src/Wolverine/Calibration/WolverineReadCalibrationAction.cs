/*
 * Reads the calibration area in blocks starting at block 1 and unpacks it into 16-bit words. It
 * checks the version marker, the block count and the header terminator, then copies each
 * calibration id's values into the device's calibration group. Word 0 holds 0x80 in its high byte
 * and the block count in its low byte. Word 1 starts the compressed header, and its low byte gives
 * the header length in words. The data words for each id follow in header order, exactly as
 * WolverineWriteCalibrationAction.GetSubmitWords lays them out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;
using WordRepacker = TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.Calibration
{
    internal class WolverineReadCalibrationAction : EulearAction
    {
        /// <summary>
        /// Used for data of ids 1 and 2, each byte read as a signed 8-bit value.
        /// </summary>
        private static readonly FixedPointType FixedPointTypeS7F0 = new FixedPointType(true, 7, 0);
        /// <summary>
        /// Used for header bytes, so ids and word counts read as 0 to 255.
        /// </summary>
        private static readonly FixedPointType FixedPointType8F0 = new FixedPointType(false, 8, 0);
        /// <summary>
        /// Used for ids other than 1 and 2, each word read as a signed 16-bit value.
        /// </summary>
        private static readonly FixedPointType FixedPointTypeS15F0 = new FixedPointType(true, 15, 0);

        public WolverineReadCalibrationAction(int maxCalBlocks)
        {
            MaxCalibrationBlocks = maxCalBlocks;
        }

        public int MaxCalibrationBlocks { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The validation steps below run before anything is written, so invalid data leaves
            // the device's calibration group unchanged.
            var readCalData = ReadAllCalibrationBlocks(eulearActionParams);
            ThrowIfCommandWordInvalid(readCalData);
            ThrowIfHeaderInvalid(readCalData);
            WriteCalDataToDevice(eulearActionParams.DeviceToActOn, readCalData);
            
            return new PropertyItem[0];
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ReadCalibrationActionIds.Action);
        }

        public override bool IsPublic()
        {
            return true;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        private List<int> ReadAllCalibrationBlocks(EulearActionParams eulearActionParams)
        {
            var packedWords = WolverineCalibrationCommon.CreateBlockReaderWriter(eulearActionParams.ConnectionAgent,
                eulearActionParams.CommandHistories).Read(1, MaxCalibrationBlocks);
            return WordRepacker.Word16BitToBytesLittleEndian.Unpack(packedWords).Select(x => (int)x).ToList();
        }

        private static void ThrowIfCommandWordInvalid(List<int> readCalData)
        {
            if (((readCalData[0] & 0xFF00) >> 8) != WolverineCalibrationCommon.Version2Identifier)
            {
                throw new ArgumentException("Invalid calibration data");
            }

            // The low byte of word 0 is the block count written by the write action. Each block is
            // 16 words, so a count of 3 needs at least 48 words read.
            if ((readCalData[0] & 0x00FF)*16 > readCalData.Count)
            {
                throw new ArgumentException("Invalid calibration data");
            }
        }

        private static void ThrowIfHeaderInvalid(List<int> readCalData)
        {
            int numberOfCompressedHeaderWords = ExtractCompressedHeaderLength(readCalData);
            // The last header word must carry 251 in its high byte. Example: with two ids the
            // header is 3 words, so word 3 must read 0xFBxx.
            if (numberOfCompressedHeaderWords >= readCalData.Count ||
                (readCalData[numberOfCompressedHeaderWords] & 0xFF00)>>8 != WolverineCalibrationCommon.EndOfHeaderIdentifier)
            {
                throw new ArgumentException("Invalid calibration data");
            }
        }

        private static void WriteCalDataToDevice(Device device, List<int> readCalData)
        {
            int numberOfCompressedHeaderWords = ExtractCompressedHeaderLength(readCalData);
            var rawHeader = DecompressAsUnsigned(readCalData.GetRange(1, numberOfCompressedHeaderWords)).ToList();
                //skip first word
            var remainingCalData = readCalData.Skip(1 + numberOfCompressedHeaderWords).ToList();


            // Decompressing yields two values per word, and stripping two leaves an even count.
            // That guarantees each id has a length entry at headerEntryIndex + 1.
            List<int> header = StripHeaderControlWords(rawHeader).ToList();
            for (int headerEntryIndex = 0; headerEntryIndex < header.Count; headerEntryIndex += 2)
            {
                //2 values per Cal ID
                var calId = header[headerEntryIndex];
                var calDataLength = header[headerEntryIndex + 1];
                // calDataLength counts stored words, not decompressed values. For ids 1 and 2, 2
                // words become 4 values, and an odd count written earlier comes back with the
                // trailing zero padding.
                if (calDataLength > remainingCalData.Count)
                {
                    throw new ArgumentException("Invalid calibration data");
                }

                var currentCalData = remainingCalData.GetRange(0, calDataLength);
                IEnumerable<int> decompressedCurrentCalData = WolverineCalibrationCommon.CalIdUsesCompressesData(calId)
                    ? DecompressAsSigned(currentCalData)
                    : currentCalData.Select(x => (int)FixedPointTypeS15F0.FixedPointToDecimal(x));
                AddCalDataToDevice(device, calId, decompressedCurrentCalData);

                // Whatever is left after the last id, such as block padding, is ignored.
                remainingCalData = remainingCalData.GetRange(calDataLength, remainingCalData.Count - calDataLength);
            }
        }

        private static int ExtractCompressedHeaderLength(IList<int> readCalData)
        {
            // The write action stores the header word count in the low byte of word 1. The high
            // byte there is the first calibration id.
            return readCalData[1] & 0xFF;
        }

        private static IEnumerable<int> StripHeaderControlWords(IEnumerable<int> headerWithControlWords)
        {
            // The first value is the header length and the last is the 251 marker; only the
            // id/count pairs between them are kept.
            int headerWithControlWordsLength = headerWithControlWords.Count();
            // first and last words are control words
            return
                headerWithControlWords.Take(headerWithControlWordsLength - 1).Skip(1);
        }

        private static void AddCalDataToDevice(Device device, int calId, IEnumerable<int> data)
        {
            var calibrationGroup = device.Properties[StandardPropertyItemIds.CalibrationModule];
            var calIdString = calId.ToString();

            // Ids with no matching child are skipped without error. For an existing id the old
            // values are replaced, not merged.
            if (calibrationGroup.HasChildPropertyItem(calIdString))
            {
                var calibrationNumericList = calibrationGroup[calIdString].AsNumericCollection();
                calibrationNumericList.Values.Clear();
                foreach (var datum in data)
                {
                    calibrationNumericList.Values.Add(datum);
                }
            }
        }

        private static IEnumerable<int> DecompressAsUnsigned(IEnumerable<int> wordsToDecompress)
        {
            return Decompress(wordsToDecompress, FixedPointType8F0);
        }

        private static IEnumerable<int> DecompressAsSigned(IEnumerable<int> wordsToDecompress)
        {
            return Decompress(wordsToDecompress, FixedPointTypeS7F0);
        }

        /// <summary>
        /// Each word yields its low byte first, then its high byte, the reverse of Compress in the
        /// write action. Example: 0x0302 with the unsigned type gives 2 then 3.
        /// </summary>
        private static IEnumerable<int> Decompress(IEnumerable<int> wordsToDecompress, FixedPointType fixedPointType)
        {
            var decompressedValues = new List<int>();
            foreach (var compressedValue in wordsToDecompress)
            {
                var leastSigBits = compressedValue & 0xFF;
                var mostSigBits = (compressedValue & 0xFF00) >> 8;
                var leastSigDecimal = (int) fixedPointType.FixedPointToDecimal(leastSigBits);
                var mostSigDecimal = (int) fixedPointType.FixedPointToDecimal(mostSigBits);
                decompressedValues.Add(leastSigDecimal);
                decompressedValues.Add(mostSigDecimal);
            }
            return decompressedValues;
        }
    }
}
