/*
 * Converts a program's DDM settings to and from a packed fitting-table record with ID 27 for the
 * second DDM generation. GetFittingTableItem packs a leading set bit, the mode flags, the polar
 * pattern index and four numeric settings, three of them offset to fit narrow fields. A program
 * whose input module is not DDM gets the record with null data. SetFromFittingTable takes the
 * first record with ID 27, reads the fields back in the same order and undoes the offsets. It
 * stores the values in the DDM module and then selects DDM as the input module.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.DDM
{
    using System.Collections.Generic;
    using System.Linq;
    using PropertyItems;
    using PropertyItems.Choices;
    using Utilities;
    using static PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
    using PropertyItemIds = PropertyItems.PropertyItemIds;

    /// <summary>
    /// Represents a record data action for Ezairo DDM gen 2.
    /// </summary>
    internal class EzairoDdm2RecordDataAction : RecordDataAction
    {
        /// <summary>
        /// The bit packer factory.
        /// </summary>
        private readonly VariableBitValuePackerFactory bitPackerFactory;

        /// <summary>
        /// The DDM 2 record ID.
        /// </summary>
        private const int Ddm2RecordId = 27;

        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoDdm2RecordDataAction"/> class.
        /// </summary>
        /// <param name="bitPackerFactory">The bit packer factory.</param>
        public EzairoDdm2RecordDataAction(VariableBitValuePackerFactory bitPackerFactory)
        {
            this.bitPackerFactory = bitPackerFactory;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.DDM.DdmRecordDataActionIds.Action);
        }

        /// <inheritdoc />
        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            // A non-DDM program still yields a record under this ID, with null data that
            // SetFromFittingTable skips.
            if (!program[InputModule].AsChoice().Value.ChoiceIdentifier.Equals(PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule))
            {
                return new FittingTableItem(Ddm2RecordId, null);
            }

            var ddmModule = program[PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule];

            // DDM Module Properties.
            var openEarModeEnabled = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeEnabled].AsBool();
            var ddmModeChoice = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.DdmMode].AsChoice().Value;
            var omniThresholdAppliesToFdm = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThresholdAppliesToFixedDirectionalMic].AsBool();
            var fixedPolarPatternChoice = (PolarPatternChoice)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.FixedPolarPattern].AsChoice().Value;

            // Casting truncates toward zero, so 55.9 dB SPL is packed as 55. The next three values
            // are truncated the same way.
            var omniThreshold = (int)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThreshold_dBSPL].GetDecimal();
            var adaptionFilterTimeConstant = (int)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].GetDecimal();
            var compensatingFilterCutoffFrequency = (int)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].GetDecimal();
            var openEarModeCutoffFreq = (int)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].GetDecimal();

            // The false flag must match the false given to GetUnpacker when reading. The gen 1
            // action uses true, with a different layout under the same record ID.
            IVariableBitValuesPacker packer = this.bitPackerFactory.GetPacker(false);
            // This first bit is always 1 and is skipped on reading. The fields total
            // 1+1+1+1+1+3+6+10+7+11 = 42 bits, and SetDdmPropertyValuesFromRecordData must mirror
            // their order and widths.
            packer.AddValue(1, 1);
            packer.AddValue(openEarModeEnabled ? 1 : 0, 1);
            packer.AddValue(ddmModeChoice.Equals(DdmModeChoice.AdaptiveDirectionalMic) ? 1 : 0, 1);
            packer.AddValue(0, 1); // Unused.
            packer.AddValue(omniThresholdAppliesToFdm ? 1 : 0, 1);
            packer.AddValue(fixedPolarPatternChoice.Index, 3);
            // The threshold is stored as an offset from 40 in 6 bits (0 to 63), so only 40 to 103
            // dB SPL fit. For example, 55 is written as 15 and read back as 15 + 40.
            packer.AddValue(omniThreshold - 40, 6);
            // The time constant is stored without offset in 10 bits, covering 0 to 1023 ms.
            packer.AddValue(adaptionFilterTimeConstant, 10);
            // Offset 100 in 7 bits covers 100 to 227 Hz, so 150 Hz is written as 50.
            packer.AddValue(compensatingFilterCutoffFrequency - 100, 7);
            // Offset 500 in 11 bits covers 500 to 2547 Hz, so 1000 Hz is written as 500.
            packer.AddValue(openEarModeCutoffFreq - 500, 11);

            // The 24 must match the value passed to GetUnpacker.
            var recordData = packer.GetPackedData(24);

            return new FittingTableItem(Ddm2RecordId, recordData);
        }

        /// <inheritdoc />
        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            // Only the first item with ID 27 is used. It must have been written by this
            // generation, since gen 1 packs a different layout under the same ID.
            var ddm2FittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == Ddm2RecordId);

            // No record, or one with null data from a non-DDM program, leaves the DDM properties
            // and the input module as they are.
            if (ddm2FittingTableItem == null || ddm2FittingTableItem.RecordData == null)
            {
                return;
            }

            var bitUnpacker = this.bitPackerFactory.GetUnpacker(ddm2FittingTableItem.RecordData, 24, false);
            SetDdmPropertyValuesFromRecordData(program, bitUnpacker);
            // The input module switches to DDM only after the values are written. If the DDM
            // choice is missing, the exception is thrown with those values already changed.
            SetInputModuleChoiceToDdm(program);
        }

        /// <summary>
        /// Sets the DDM property values from record data.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="bitUnpacker">The bit unpacker.</param>
        private static void SetDdmPropertyValuesFromRecordData(PropertyItem program, IVariableBitValuesUnpacker bitUnpacker)
        {
            bitUnpacker.RetrieveBitsAsValue(1); // Flags bit, ignored for retrieval.
            var openEarModeEnabled = bitUnpacker.RetrieveBitsAsValue(1) != 0;
            var adaptiveMode = bitUnpacker.RetrieveBitsAsValue(1) != 0;
            bitUnpacker.RetrieveBitsAsValue(1); // Unused bit, must retrieve for padding.
            var omniThresholdAppliesToFdm = bitUnpacker.RetrieveBitsAsValue(1) != 0;
            var fixedPolarPatternIndex = bitUnpacker.RetrieveBitsAsValue(3);
            // Each offset added here must equal the one subtracted in GetFittingTableItem, or
            // values shift on every round trip.
            var omniThreshold = bitUnpacker.RetrieveBitsAsValue(6) + 40;
            var adaptionFilterTimeConstant = bitUnpacker.RetrieveBitsAsValue(10);
            var compensatingFilterCutoffFrequency = bitUnpacker.RetrieveBitsAsValue(7) + 100;
            var openEarModeCutoffFreq = bitUnpacker.RetrieveBitsAsValue(11) + 500;

            var ddmModule = program[PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule];
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeEnabled].SetBool(openEarModeEnabled);
            // A 0 mode bit restores the fixed mode, since packing maps every non-adaptive choice
            // to 0.
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.DdmMode].AsChoice().Value = adaptiveMode ? (Choice)DdmModeChoice.AdaptiveDirectionalMic : DdmModeChoice.FixedDirectionalMic;
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThresholdAppliesToFixedDirectionalMic].SetBool(omniThresholdAppliesToFdm);
            // The 3-bit index picks from PolarPatternChoice.AllChoices, matching the Index packed
            // in GetFittingTableItem.
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.FixedPolarPattern].AsChoice().Value = PolarPatternChoice.AllChoices[fixedPolarPatternIndex];

            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThreshold_dBSPL].SetDecimal(omniThreshold);
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].SetDecimal(adaptionFilterTimeConstant);
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].SetDecimal(compensatingFilterCutoffFrequency);
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].SetDecimal(openEarModeCutoffFreq);
        }

        /// <summary>
        /// Sets the input module choice to DDM.
        /// </summary>
        /// <param name="program">The program.</param>
        private static void SetInputModuleChoiceToDdm(PropertyItem program)
        {
            var inputModule = program[InputModule].AsChoice();

            // Set input module to DDM.
            var ddmChoice = inputModule.Choices.FirstOrDefault(x => x.ChoiceIdentifier.Equals(PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule));
            // The DDM choice must already be among the input module's choices, because it is
            // found, not created.
            if (ddmChoice == null)
            {
                throw new System.InvalidOperationException("Could not set InputModule from FittingTable. InputModule does not contain choice for " + PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule);
            }

            inputModule.Value = ddmChoice;
        }
    }
}
