/*
 * Converts a program's DDM settings to and from a packed fitting-table record with ID 27 for the
 * first DDM generation. GetFittingTableItem reads eight DDM properties and packs them in a fixed
 * bit order with a packer from the shared factory. For a program whose input module is not DDM, it
 * returns the record with no data. SetFromFittingTable takes the first record with ID 27, unpacks
 * the same fields in the same order and writes them back into the DDM module. It then makes DDM
 * the program's input module.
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
    /// Represents a record data action for Ezairo DDM gen 1.
    /// </summary>
    internal class EzairoDdm1RecordDataAction : RecordDataAction
    {
        /// <summary>
        /// The DDM record ID.
        /// </summary>
        private const int Ddm1RecordId = 27;

        /// <summary>
        /// The bit packer factory.
        /// </summary>
        private readonly VariableBitValuePackerFactory bitPackerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoDdm1RecordDataAction"/> class.
        /// </summary>
        /// <param name="bitPackerFactory">The bit packer factory.</param>
        public EzairoDdm1RecordDataAction(VariableBitValuePackerFactory bitPackerFactory)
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
            // Only a program whose input module is DDM gets packed data. Any other program still
            // yields a record under the same ID, but with null data, which SetFromFittingTable
            // treats as nothing to restore.
            if (!program[InputModule].AsChoice().Value.ChoiceIdentifier.Equals(PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule))
            {
                return new FittingTableItem(Ddm1RecordId, null);
            }

            var ddmModule = program[PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule];

            var openEarModeEnabled = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeEnabled].AsBool();
            var ddmModeChoice = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.DdmMode].AsChoice().Value;
            var omniThresholdAppliesToFdm = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThresholdAppliesToFixedDirectionalMic].AsBool();
            var fixedPolarPatternChoice = (PolarPatternChoice)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.FixedPolarPattern].AsChoice().Value;
            // The casts to int drop any fraction toward zero, so a threshold of 55.7 is stored as
            // 55. The other three numeric values are truncated the same way.
            var omniThreshold = (int)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThreshold_dBSPL].GetDecimal();
            var adaptionFilterTimeConstant = (int)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].GetDecimal();
            var compensatingFilterCutoffFrequency = (int)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].GetDecimal();
            var openEarModeCutoffFreq = (int)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].GetDecimal();

            // The true flag here must match the true given to GetUnpacker in SetFromFittingTable.
            // The gen 2 action passes false to both.
            IVariableBitValuesPacker packer = this.bitPackerFactory.GetPacker(true);
            // The layout is 1 + 16 + 16 + 16 + 16 + 1 + 1 + 3 = 70 bits.
            // SetDdmPropertyValuesFromRecordData reads the fields in exactly this order and width,
            // so any change here must be made there too.
            packer.AddValue(omniThresholdAppliesToFdm ? 1 : 0, 1);
            // The frequencies, threshold and time constant are stored without offset in 16 bits
            // each, so 1000 Hz is written as 1000.
            packer.AddValue(compensatingFilterCutoffFrequency, 16);
            packer.AddValue(omniThreshold, 16);
            packer.AddValue(adaptionFilterTimeConstant, 16);
            packer.AddValue(openEarModeCutoffFreq, 16);
            packer.AddValue(openEarModeEnabled ? 1 : 0, 1);
            // The mode is reduced to one bit: 1 for adaptive and 0 for any other choice, which
            // reads back as fixed.
            packer.AddValue(ddmModeChoice.Equals(DdmModeChoice.AdaptiveDirectionalMic) ? 1 : 0, 1);
            // The polar pattern is stored as its index in 3 bits (0 to 7). It is restored by
            // indexing PolarPatternChoice.AllChoices.
            packer.AddValue(fixedPolarPatternChoice.Index, 3);

            // The 24 must match the value given to GetUnpacker when the record is read.
            var recordData = packer.GetPackedData(24);

            return new FittingTableItem(Ddm1RecordId, recordData);
        }

        /// <inheritdoc />
        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            // Only the first item with ID 27 is used. The gen 2 action uses the same ID with
            // another layout, so a record must be read by the generation that wrote it.
            var ddm1FittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == Ddm1RecordId);

            // A missing record, or one written for a non-DDM program, leaves both the DDM
            // properties and the input module unchanged.
            if (ddm1FittingTableItem == null || ddm1FittingTableItem.RecordData == null)
            {
                return;
            }

            var bitUnpacker = this.bitPackerFactory.GetUnpacker(ddm1FittingTableItem.RecordData, 24, true);
            SetDdmPropertyValuesFromRecordData(program, bitUnpacker);
            // Values are written before the input module is switched. If the DDM choice is
            // missing, the exception comes after the DDM properties have already changed.
            SetInputModuleChoiceToDdm(program);
        }

        /// <summary>
        /// Sets the DDM property values from record data.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="bitUnpacker">The bit unpacker.</param>
        private static void SetDdmPropertyValuesFromRecordData(PropertyItem program, IVariableBitValuesUnpacker bitUnpacker)
        {
            // Fields are read back in the packing order of GetFittingTableItem, and a nonzero
            // one-bit field means true.
            var omniThresholdAppliesToFdm = bitUnpacker.RetrieveBitsAsValue(1) != 0;
            var compensatingFilterCutoffFrequency = bitUnpacker.RetrieveBitsAsValue(16);
            var omniThreshold = bitUnpacker.RetrieveBitsAsValue(16);
            var adaptionFilterTimeConstant = bitUnpacker.RetrieveBitsAsValue(16);
            var openEarModeCutoffFreq = bitUnpacker.RetrieveBitsAsValue(16);
            var openEarModeEnabled = bitUnpacker.RetrieveBitsAsValue(1) != 0;
            var adaptiveMode = bitUnpacker.RetrieveBitsAsValue(1) != 0;
            var fixedPolarPatternIndex = bitUnpacker.RetrieveBitsAsValue(3);

            var ddmModule = program[PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule];
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThresholdAppliesToFixedDirectionalMic].SetBool(omniThresholdAppliesToFdm);
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].SetDecimal(compensatingFilterCutoffFrequency);
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThreshold_dBSPL].SetDecimal(omniThreshold);
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].SetDecimal(adaptionFilterTimeConstant);
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].SetDecimal(openEarModeCutoffFreq);
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeEnabled].SetBool(openEarModeEnabled);
            // The cast to Choice gives the conditional expression one type for both branches.
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.DdmMode].AsChoice().Value = adaptiveMode ? (Choice)DdmModeChoice.AdaptiveDirectionalMic : DdmModeChoice.FixedDirectionalMic;
            ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.FixedPolarPattern].AsChoice().Value = PolarPatternChoice.AllChoices[fixedPolarPatternIndex];
        }

        /// <summary>
        /// Sets the input module choice to DDM.
        /// </summary>
        /// <param name="program">The program.</param>
        private static void SetInputModuleChoiceToDdm(PropertyItem program)
        {
            var inputModule = program[InputModule].AsChoice();
            // The DDM entry is looked up by identifier among the choices the input module already
            // offers, not created, so the program definition must list it.
            var choice = inputModule.Choices.FirstOrDefault(x => x.ChoiceIdentifier.Equals(PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule));
            if (choice == null)
            {
                throw new System.InvalidOperationException("Could not set InputModule from FittingTable. InputModule does not contain choice for " + PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule);
            }

            inputModule.Value = choice;
        }
    }
}
