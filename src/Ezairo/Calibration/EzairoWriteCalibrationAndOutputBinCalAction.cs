using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Ezairo.Calibration
{
    /// <summary>
    /// An action to write Calibration to an Ezairo program and then write Output Bin Calibration to the Program's priority stack.
    /// Only supports Output Bin Calibration with a correctly described item ID and appropriate number format.
    /// </summary>
    internal class EzairoWriteCalibrationAndOutputBinCalAction : EzairoWriteCalibrationAction
    {
        /// <summary>
        /// Command ID that is passed to the 16-word block writer for the output-bin write.
        /// </summary>
        private const int WriteOutputBinCalCommandId = 0x8000E1;

        /// <inheritdoc />
        public EzairoWriteCalibrationAndOutputBinCalAction(int maxNumCalBlocks, IEnumerable<CalibrationScheme2PropertyItemDescriptor> calibrationPropertyItemDescriptors) : base(maxNumCalBlocks, calibrationPropertyItemDescriptors)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The calibration table is written first; the output-bin write runs only if that write
            // succeeds.
            base.DoAction(eulearActionParams);
            var connectionAgent = eulearActionParams.ConnectionAgent;
            var directToEepromHistory = eulearActionParams.CommandHistories[CommandHistoryIds.DirectToEEPROM];
            var submitWords = CalcSubmitWords(eulearActionParams);
            // A separate writer, with the block id from bit 12, going through the direct-to-EEPROM
            // command history.
            var readerWriter = new EzairoReaderWriter16WordBlocks(12, connectionAgent, directToEepromHistory, WriteOutputBinCalCommandId);
            readerWriter.Write(0, submitWords);
            return EulearAction.EmptyActionResult;
        }

        /// <summary>
        /// Expects PropertyGroup to contain CalibrationScheme2PropertyItemDescriptors.Output_dB with FormatSpecifier EzairoCalibrationTableFormatter.FormatSpecifierGainSchedule and generate submit words accordingly
        /// </summary>
        private IEnumerable<long> CalcSubmitWords(EulearActionParams eulearActionParams)
        {
            var calPropertyGroup = eulearActionParams.GetCalibrationPropertyGroup();
            var outputBinCal = calPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.Output_dB];
            // The output item is taken from the same descriptor conversion used for the table, and
            // then its format is checked.
            var calItem = GetCalItemFromPropertyItem(outputBinCal);
            if (calItem.FormatSpecifier != EzairoCalibrationTableFormatter.FormatSpecifierGainSchedule)
            {
                throw new InvalidOperationException("Cannot submit Output Bin Calibration. Invalid FormatSpecifier '" + calItem.FormatSpecifier + "'");
            }
            // Skips the leading value and casts each remaining value to a byte, so only the low 8
            // bits are kept.
            var bytes = calItem.Values.Skip(1).Select(x => unchecked((byte)(long)x)).ToList();
            // Pads with zeros so the bytes divide into whole 3-byte words.
            while (bytes.Count % 3 != 0)
            {
                bytes.Add(0);
            }
            List<long> submitWords = new List<long>();
            for (int index = 0; index < bytes.Count; index += 3)
            {
                var b0 = bytes[index];
                var b1 = bytes[index + 1];
                var b2 = bytes[index + 2];
                // Big-endian packing, so bytes 1, 2, 3 become 0x010203.
                submitWords.Add((b0 << 16) | (b1 << 8) | b2);
            }
            return submitWords;
        }
    }
}
