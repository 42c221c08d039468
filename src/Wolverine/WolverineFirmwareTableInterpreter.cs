/*
 * Decodes the firmware table that is read from the device block by block, and fills
 * MutableFirmwareInfo with the results. The caller gets the read command for each block from
 * GetReadCommandForBlock, then passes the 30 returned values to HandleReadData. That method
 * unpacks them into 20-bit words. Block 0 also gives the firmware version and manufacturer id. The
 * remaining words are read as (identifier, version) pairs, and each pair is added as a module
 * info. Module infos build up across blocks. Once the end-of-table marker appears, the FFT bin
 * count is derived from all modules collected so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineFirmwareTableInterpreter : FirmwareTableInterpreter
    {
        /// <summary>
        /// HandleReadData rejects a block whose raw value count differs from this number.
        /// </summary>
        private const int ValuesToReadPerBlock = 30; // per block
        public const int BaseReadFirmwareCommand = 94;

        private const int EmptyModuleIdentifier = 0x000000;
        /// <summary>
        /// All 20 bits are set. Parsing stops at this identifier, and any words after it in the
        /// block are ignored.
        /// </summary>
        private const int EndOfTableModuleIdentifier = 0xFFFFF;
        private const int FrameworkModuleNumber = 1;
        /// <summary>
        /// An entry for this module is followed by two extra words in the same block, which give
        /// the sizes set in HandleFrameworkExtraData.
        /// </summary>
        private const int FrameWorkExtraModuleNumber = 14;

        public WolverineFirmwareTableInterpreter()
        {
            //Default values - will be overridden if framework requires the extra module
            MutableFirmwareInfo.NumMdaBlocks = 8;
            MutableFirmwareInfo.NumFittingTableBlocks = 8;
            MutableFirmwareInfo.NumCalBlocks = 6;
            MutableFirmwareInfo.NumPrograms = 4;
            MutableFirmwareInfo.LoggingPeriodMinutes = 10;
        }

        public override int GetNumValuesToReadPerBlock()
        {
            return ValuesToReadPerBlock;
        }

        private void HandleFrameworkExtraData(int firstExtraDataWord, int secondExtraDataWord)
        {
            // Example: a first word of 0x08084 gives 8 MDA blocks, 8 fitting-table blocks and 4
            // programs. A second word of 0x00A06 gives a logging period of 10 minutes and 6
            // calibration blocks.
            MutableFirmwareInfo.NumMdaBlocks = (firstExtraDataWord & 0xFF000) >> 12;
            MutableFirmwareInfo.NumFittingTableBlocks = (firstExtraDataWord & 0xFF0) >> 4;
            MutableFirmwareInfo.NumPrograms = firstExtraDataWord & 0xF;
            MutableFirmwareInfo.LoggingPeriodMinutes = (secondExtraDataWord & 0xFF00) >> 8;
            MutableFirmwareInfo.NumCalBlocks = secondExtraDataWord & 0xFF;
        }

        private void AddFirmwareModuleInfo(int moduleNumber, int moduleVariant, int moduleVersion)
        {
            // Example: 0x10203 gives version 1.2.3.
            int majorVersion = (moduleVersion & 0xF0000) >> 16; //bits 16-19
            int minorVersion = (moduleVersion & 0xFF00) >> 8; //bits 8-15
            int patchVersion = (moduleVersion & 0xFF); //bits 0-7

            var firmwareModuleInfo = new FirmwareModuleInfo(
                new FirmwareModuleIdentifier(moduleNumber, moduleVariant),
                new FirmwareModuleVersion(majorVersion, minorVersion, patchVersion));

            MutableFirmwareInfo.ModuleInfos.Add(firmwareModuleInfo);
        }

        private static int GetModuleNumberFromIdentifier(int moduleIdentifier)
        {
            // Example: identifier 0x00E05 gives module 14, variant 5.
            return (moduleIdentifier & 0xFFF00) >> 8; //bits 8-19
        }

        private static int GetModuleVariantNumberFromIdentifier(int moduleIdentifier)
        {
            return moduleIdentifier & 0xFF; //bits 0-7
        }

        public static int LookupSampleRate(int sampleRateCode)
        {
            // Codes outside 0 to 11 fall back to the same rate as code 0.
            switch (sampleRateCode)
            {
                case 0: return 16_000;
                case 1: return 23_270;
                case 2: return 8_000;
                case 3: return 9_850;
                case 4: return 10_675;
                case 5: return 11_640;
                case 6: return 19_690;
                case 7: return 21_330;
                case 8: return 32_000;
                case 9: return 39_380;
                case 10: return 42_670;
                case 11: return 46_550;
                default: return 16_000;
            }
        }

        private bool HandleFirmwareConfigDataBlock(IEnumerable<long> dataBlockWords)
        {
            int index = 0;
            bool finished = false;
            // Indexing needs a list, so the words are materialised once rather than enumerated
            // again on each access.
            IList<long> words = dataBlockWords as IList<long> ?? dataBlockWords.ToList();
            while (index < words.Count())
            {
                var moduleIdentifier = (int) words[index];
                var moduleVersion = (int) words[index + 1];
                index = index + 2;
                // The marker pair is consumed before this check, so its version word is never used
                // and the loop exits with finished set.
                if (moduleIdentifier == EndOfTableModuleIdentifier)
                {
                    finished = true;
                    break;
                }
                if (moduleIdentifier == EmptyModuleIdentifier)
                {
                    continue;
                }

                int moduleNumber = GetModuleNumberFromIdentifier(moduleIdentifier);
                int moduleVariantNumber = GetModuleVariantNumberFromIdentifier(moduleIdentifier);

                switch (moduleNumber)
                {
                    case FrameworkModuleNumber:
                        // The framework module's variant field is used as the sample-rate code.
                        // The module is still recorded as a module info below.
                        MutableFirmwareInfo.SampleRate = LookupSampleRate(moduleVariantNumber);
                        break;
                    case FrameWorkExtraModuleNumber:
                        // The two extra words must fit in the current block. If the entry is the
                        // last pair in the block, an exception is thrown instead of reading the
                        // next block.
                        if (index + 2 > words.Count())
                        {
                            throw new ArgumentException(
                                "Invalid Firmware block data. Not enough data " +
                                "for Framework Module");
                        }
                        HandleFrameworkExtraData((int)words[index], (int)words[index+1]);
                        index = index + 2;
                        break;
                }

                AddFirmwareModuleInfo(moduleNumber, moduleVariantNumber, moduleVersion);
            }

            // The calculator is only built once the end marker is seen, because it needs every
            // module info. It throws if neither module 2 nor module 12 was listed.
            if (finished)
            {
                var numberFftBinsCalculator =
                    new WolverineNumFftBinsCalculator(MutableFirmwareInfo.ModuleInfos);
                MutableFirmwareInfo.NumFftBins = numberFftBinsCalculator.GetNumFftBins();
            }
            return finished;
        }

        public override long GetReadCommandForBlock(int blockId)
        {
            if (blockId < 0)
            {
                throw new ArgumentException("Block Id must be greater than or equal to 0");
            }

            // The block number plus one sits in bits 8 and up. Example: block 0 gives 94 | 0x100 =
            // 350.
            return BaseReadFirmwareCommand | ((blockId + 1) << 8);
        }

        public override bool HandleReadData(int blockId, IEnumerable<long> values)
        {
            if (values.Count() != GetNumValuesToReadPerBlock())
            {
                throw new ArgumentException("Number of values read for Firmware block not as expected");
            }

            IEnumerable<long> dataBlockWords = Word20BitToBytes.Unpack(values);
            // Only block 0 carries these two leading words, so its module pairs start at word 2.
            if (blockId == 0) //Contains version & manufacturer
            {
                MutableFirmwareInfo.FirmwareVersion = (int) dataBlockWords.ElementAt(0);
                MutableFirmwareInfo.ManufacturerId = (int) dataBlockWords.ElementAt(1);
                dataBlockWords = dataBlockWords.Skip(2);
            }

            // Returns true once the end-of-table marker has appeared in this block.
            return HandleFirmwareConfigDataBlock(dataBlockWords);
        }
    }
}
