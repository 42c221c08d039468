/*
 * Builds a calibration image from the calibration property group and writes it in blocks starting
 * at block 1. Values are range-checked first, so nothing is sent if any id is out of range.
 * GetSubmitWords lays out word 0, the compressed header, each id's data and zero padding up to a
 * multiple of 16 words. The image length is checked against MaxCalBlocks before the words are
 * packed little-endian. The layout must match what WolverineReadCalibrationAction parses.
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
    internal class WolverineWriteCalibrationAction : EulearAction
    {
        public WolverineWriteCalibrationAction(int maxCalBlocks)
        {
            MaxCalBlocks = maxCalBlocks;
        }

        public int MaxCalBlocks { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var calPropertyGroup = eulearActionParams.GetCalibrationPropertyGroup();
            ValidateCalibrationValues(calPropertyGroup);
            var toUpload = GetSubmitWords(calPropertyGroup);

            // Each block is 32 bytes, which is 16 words. With MaxCalBlocks = 3, at most 48 words
            // are accepted.
            if (toUpload.Count > MaxCalBlocks*16)
            {
                throw new InvalidOperationException("Calibration data exceeds maximum block size of " +
                                                    MaxCalBlocks);
            }

            var packedBytes = WordRepacker.Word16BitToBytesLittleEndian.Pack(toUpload.Select(x => (long)x));
            var connectionAgent = eulearActionParams.ConnectionAgent;
            var commandHistories = eulearActionParams.CommandHistories;

            WolverineCalibrationCommon.CreateBlockReaderWriter(connectionAgent, commandHistories)
                .Send(1, packedBytes);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(WriteCalibrationActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Pairs values into words, the first in the low byte and the second in the high byte. An
        /// odd count gets 0 in the last high byte. Masking keeps two's-complement bytes, so [5, -1,
        /// 7] becomes [0xFF05, 0x0007].
        /// </summary>
        private static List<int> Compress(IList<int> toCompress)
        {
            var compressed = new List<int>();
            var toCompressList = toCompress.ToList();
            for (int i = 0; i < toCompressList.Count; i += 2)
            {
                var leastSigBits = toCompressList[i] & 0xFF;
                var mostSigBits = ((i == toCompress.Count - 1) ? 0 : toCompress[i + 1]) & 0xFF;
                compressed.Add((mostSigBits << 8) | leastSigBits);
            }

            return compressed;
        }

        private static List<int> GetSubmitWords(IEnumerable<PropertyItem> calPropertyGroup)
        {
            var calDataInfoHeader = new List<int>();
            var calDataBlocks = new List<int>();
            foreach (var calProperty in calPropertyGroup)
            {
                // Child identifiers must parse as integers; int.Parse throws otherwise.
                int calId = int.Parse(calProperty.Identifier);
                var currentCalData =
                    calProperty.AsNumericCollection().Values.Select(x => (int)x).ToList();
                if (WolverineCalibrationCommon.CalIdUsesCompressesData(calId))
                {
                    currentCalData = Compress(currentCalData);
                }
                // The count is in stored words after any compression, which is how the read action
                // consumes it. Header entries are compressed to one byte each, so ids and counts
                // must fit in 0 to 255.
                calDataInfoHeader.Add(calId);
                calDataInfoHeader.Add(currentCalData.Count);
                calDataBlocks.AddRange(currentCalData);
            }

            //First word is the total length of the header (which is the length of the compressed values)
            calDataInfoHeader.Insert(0, 0); //Insert 0 because we don't know the length yet
            calDataInfoHeader.Add(WolverineCalibrationCommon.EndOfHeaderIdentifier);
            // The list holds the placeholder, n id/count pairs and the marker, 2n + 2 entries in
            // all. Halving gives n + 1, exactly the number of words Compress yields. Example: ids
            // 1 and 3 give [3, 1, 2, 3, 3, 251].
            calDataInfoHeader[0] = calDataInfoHeader.Count/2;
            // This leading 0 reserves word 0, which is overwritten below with the marker and block
            // count.
            var compressedCalDataInfoHeader = new List<int>
            {
                0
            };
            compressedCalDataInfoHeader.AddRange(Compress(calDataInfoHeader));

            var submitWords = new List<int>();

            submitWords.AddRange(compressedCalDataInfoHeader
                .Concat(calDataBlocks));


            var blocklessLength = submitWords.Count;
            //pad until end of block if needed
            var fractionalBlocksRemaining = (blocklessLength%16 == 0) ? 0 : 16 - (blocklessLength%16);

            submitWords.AddRange(Enumerable.Repeat(0, fractionalBlocksRemaining));

            //First word is the number of 32 byte blocks in this buffer, 
            //bit 15 is WRITE TO NVS
            var numBlocks = submitWords.Count/16 & 0xFF;

            // Bit 15 requests a write to non-volatile storage; its high byte 0x80 is also the
            // version 2 marker that the reader checks.
            submitWords[0] = 0x8000 | numBlocks;
            return submitWords;
        }

        /// <summary>
        /// Ids 1 and 2 get 8 bits per value, so they must fit -128 to 127; other ids must fit a
        /// signed 16-bit range. Bounds are inclusive, and every id is checked before anything is
        /// built.
        /// </summary>
        private static void ValidateCalibrationValues(IEnumerable<PropertyItem> calPropertyItems)
        {
            foreach (var calPropertyItem in calPropertyItems)
            {
                var calId = int.Parse(calPropertyItem.Identifier);
                var calValues = calPropertyItem.AsNumericCollection().Values;
                var minRange = Int16.MinValue;
                var maxRange = Int16.MaxValue;

                if (WolverineCalibrationCommon.CalIdUsesCompressesData(calId))
                {
                    minRange = SByte.MinValue;
                    maxRange = SByte.MaxValue;
                }

                if (calValues.Any(x => x < minRange || x > maxRange))
                {
                    throw new InvalidOperationException(string.Format(
                        "Calibration Id {0} contains values out of range. Values must be between {1} and {2}", calId,
                        minRange, maxRange));
                }
            }
        }
    }
}
