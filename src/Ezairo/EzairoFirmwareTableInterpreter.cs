/*
 * Decodes the firmware configuration table, which is read from the device in 16-word blocks, into
 * the inherited MutableFirmwareInfo. Block 0 starts with the firmware version and manufacturer id.
 * After that, each block holds pairs of module identifier and version words. A framework module
 * entry is followed by two extra words that carry the device's sizing data. HandleReadData returns
 * true once the end-of-table identifier has been seen, which tells the caller whether the table is
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoFirmwareTableInterpreter : FirmwareTableInterpreter
    {
        /// <summary>
        /// Read command for block 0. It is also used by the comms unlock action as a probe read.
        /// </summary>
        public const int BaseReadFirmwareConfigCommand = 0x800140;
        
        private const int EmptyModuleIdentifier = 0;
        private const int EndOfTableModuleIdentifier = 0xFFFFFF;
        private const int FrameworkModuleNumber = 1;
        /// <summary>
        /// Receiving this exact identifier causes table decoding to throw.
        /// </summary>
        private const int SimpleInterfacesModuleIdentifier = 0x23001;

        private void AddFirmwareModuleInfo(int moduleNumber, int moduleVariant, int moduleVersion)
        {
            // Splits the 24-bit version word into three bytes, high to low: 0x010203 becomes
            // version parts 1, 2 and 3.
            var firmwareVersion = new FirmwareModuleVersion((moduleVersion & 0xFF0000) >> 16, (moduleVersion & 0xFF00) >> 8, (moduleVersion & 0xFF));
            var firmwareModuleInfo = new FirmwareModuleInfo(new FirmwareModuleIdentifier(moduleNumber, moduleVariant), firmwareVersion);
            MutableFirmwareInfo.ModuleInfos.Add(firmwareModuleInfo);
        }

        public override long GetReadCommandForBlock(int blockId)
        {
            if (blockId < 0)
            {
                throw new ArgumentException("Block Id must be greater than or equal to 0");
            }
            // The block id goes into bits 12 and up of the command, so block 2 gives 0x800140 |
            // 0x2000 = 0x802140. A negative id is rejected before shifting.
            return BaseReadFirmwareConfigCommand | (blockId << 12);
        }

        /// <summary>
        /// Unpacks the two framework extra words byte by byte. Example: a second word of 0x500A04
        /// gives a sample rate of 0x50 * 200 = 16000, a logging period of 10 minutes and 4 cal
        /// blocks.
        /// </summary>
        private void HandleFrameworkData(int moduleVariant, int firstExtraDataWord, int secondExtraDataWord)
        {
            MutableFirmwareInfo.NumFftBins =  GetNumFftBinsFromFrameworkVariant(moduleVariant);
            MutableFirmwareInfo.TimeDomainFilterBankDefinition = GetTimeDomainFilterBankDefinitionFromFrameworkVariant(moduleVariant);
            MutableFirmwareInfo.NumMdaBlocks = (firstExtraDataWord & 0xFF0000) >> 16;
            MutableFirmwareInfo.NumFittingTableBlocks = (firstExtraDataWord & 0xFF00) >> 8;
            MutableFirmwareInfo.NumPrograms = firstExtraDataWord & 0xFF;
            MutableFirmwareInfo.SampleRate = ((secondExtraDataWord & 0xFF0000) >> 16) * 200;
            MutableFirmwareInfo.LoggingPeriodMinutes = (secondExtraDataWord & 0xFF00) >> 8;
            MutableFirmwareInfo.NumCalBlocks = secondExtraDataWord & 0xFF;
        }

       /// <summary>
       /// Only the low byte of the variant is used. Values 1 to 4, 5 to 8 and 9 to 12 each map in
       /// turn to 16, 32, 64 and 128 bins. Any other value, including 0, throws.
       /// </summary>
       private static int GetNumFftBinsFromFrameworkVariant(int frameworkVariant)
        {
            switch (frameworkVariant & 0xFF)
            {
                case 1:
                case 5:
                case 9:
                    return 16;
                case 2:
                case 6:
                case 10:
                    return 32;
                case 3:
                case 7:
                case 11:
                    return 64;
                case 4:
                case 8:
                case 12:
                    return 128;
            }
            throw new InvalidOperationException("Cannot get num fft bins. Framework Variant '" + frameworkVariant + "' unsupported"); 
        }

        internal static IList<int> GetTimeDomainFilterBankDefinitionFromFrameworkVariant(int frameworkVariant)
        {
            // The bits above the low byte select the filter bank. Because the variant is masked to
            // 12 bits when it is decoded, this id is 0 to 15 in practice; 0 means no filter bank
            // (null), 1 selects the fixed list, and anything else throws.
            var timeDomainFilterBankIdentifier = (frameworkVariant >> 8);
            switch (timeDomainFilterBankIdentifier)
            {
                case 0:
                    return null;
                case 1:
                    return new[] { 688, 1438, 2813 };
            }
            throw new InvalidOperationException($"The time domain filter bank identifier {timeDomainFilterBankIdentifier} is not a recognised identifier");
        }

        private static int GetModuleNumberFromIdentifier(int moduleIdentifier)
        {
            // Bits 12 to 23 hold the module number, so identifier 0x001105 gives module number 1.
            return (moduleIdentifier & 0xFFF000) >> 12;
        }

        private static int GetModuleVariantNumberFromIdentifier(int moduleIdentifier)
        {
            // The low 12 bits hold the variant, so 0x001105 gives variant 0x105: 16 FFT bins from
            // low byte 5, and filter bank 1 from 0x105 >> 8.
            return moduleIdentifier & 0xFFF;
        }

        /// <summary>
        /// Walks the block as identifier and version word pairs. Each pair moves the index on by
        /// two, and a framework entry moves it on by two more. Blocks arrive with 16 values, or 14
        /// for block 0 once its header is skipped, so the pairs line up in the usual case. The
        /// method returns true only if the end identifier was found in this block.
        /// </summary>
        private bool HandleFirmwareConfigDataBlock(IEnumerable<long> readDataBlock)
        {
            int i = 0;
            bool endOfTableFound = false;
            // Materialises the block once so that indexing does not re-enumerate it. The Skip
            // result passed in for block 0 is not an IList, so it takes the ToList path.
            IList<long> readDataBlockAsList = readDataBlock as IList<long> ?? readDataBlock.ToList();
            while (i < readDataBlockAsList.Count())
            {
                int moduleIdentifier = (int) readDataBlockAsList[i];
                int moduleVersion = (int) readDataBlockAsList[i + 1];
                i += 2;
                // The end marker stops decoding at once. Any words after it in the block are
                // ignored, and its version word is not recorded.
                if (moduleIdentifier == EndOfTableModuleIdentifier)
                {
                    endOfTableFound = true;
                    break;
                }

                // An empty identifier marks an unused slot; its version word has already been
                // stepped over and nothing is recorded.
                if (moduleIdentifier != EmptyModuleIdentifier)
                {
                    if (moduleIdentifier == SimpleInterfacesModuleIdentifier)
                    {
                        throw new InvalidOperationException("SimpleInterfaceModule is not supported");
                    }
                    
                    int moduleNumber = GetModuleNumberFromIdentifier(moduleIdentifier);
                    int moduleVariant = GetModuleVariantNumberFromIdentifier(moduleIdentifier);

                    if (moduleNumber == FrameworkModuleNumber)
                    {
                        // The framework's two extra words must sit in the same block right after
                        // its version word; otherwise the block is rejected.
                        if (i + 2 > readDataBlockAsList.Count)
                        {
                              throw new ArgumentException("Invalid Firmware block data. Not enough data for Framework Module");
                        }
                        HandleFrameworkData(moduleVariant, (int) readDataBlockAsList[i], (int) readDataBlockAsList[i + 1]);
                        i += 2;
                    }

                    // Every non-empty module is recorded, framework included, and it is recorded
                    // after any framework data has been applied.
                    AddFirmwareModuleInfo(moduleNumber, moduleVariant, moduleVersion);
                }
            }
            return endOfTableFound;
        }

        public override int GetNumValuesToReadPerBlock()
        {
            return EzairoConstants.Num24BitDataWordsPerBlock;
        }

        public override bool HandleReadData(int blockId, IEnumerable<long> values)
        {
            // The size check is done on the full block before block 0's header is skipped, so
            // every block must have exactly 16 values.
            if (values.Count() != GetNumValuesToReadPerBlock())
            {
                throw new ArgumentException("Number of values read for Firmware block not as expected");
            }

            if (blockId == 0)
            {
                // Only block 0 carries this two-word header, which leaves 14 values for module
                // pairs.
                MutableFirmwareInfo.FirmwareVersion = (int) values.ElementAt(0);
                MutableFirmwareInfo.ManufacturerId = (int) values.ElementAt(1);
                values = values.Skip(2);
            }
            return HandleFirmwareConfigDataBlock(values);
        }
    }
}
