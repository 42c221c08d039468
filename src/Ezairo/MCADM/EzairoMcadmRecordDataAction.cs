/*
 * Writes the MCADM settings of a program into a fitting table record as a packed bit stream, and
 * restores those settings from such a record. GetFittingTableItem packs the mode flag, omni
 * threshold flag, adaption time, filter cutoff, channel count and per-channel fields in a fixed
 * order. SetPropertyValuesFromRecordData unpacks them in exactly the same order and with the same
 * widths. The record id decides the width of the adaption time field, so writer and reader must
 * agree on it. After restoring values, SetFromFittingTable switches the program's input module to
 * MCADM.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCADM
{
    using PropertyItems;
    using PropertyItems.Choices;
    using static PropertyItems.PropertyItemIds.MCADM.McadmPropertyItemIds;
    using static PropertyItems.PropertyItemIds.MCADM.McadmRecordDataActionIds;

    /// <summary>
    /// Holds the EulearAction responsible for recording MCADM information to the hearing aid's fitting table
    /// (format specified in the corresponding feature specification).
    /// </summary>
    class EzairoMcadmRecordDataAction : RecordDataAction
	{
		private readonly VariableBitValuePackerFactory bitPackerFactory;

		private const Int32 RecordDataId = 129;
		private const Int32 RecordDataIdV2 = 130;

		public EzairoMcadmRecordDataAction(VariableBitValuePackerFactory bitPackerFactory)
		{
			this.bitPackerFactory = bitPackerFactory;
		}

		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(Action);
		}

		public override FittingTableItem GetFittingTableItem(PropertyItem program)
		{
			var inputModule = program[PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice();

		    if (!inputModule.Value.ChoiceIdentifier.Equals(PropertyItemIds.MCADM.McadmPropertyItemIds.McadmModule))
		    {
		        // When MCADM is not the selected input module, the record is emitted with null
		        // data; SetFromFittingTable ignores such a record.
		        return new FittingTableItem(RecordDataId, null);
		    }

			var mcadmProgram = program[McadmModule];

			var bitPacker = bitPackerFactory.GetPacker(addHeader: true);

			var modeChoice = mcadmProgram[McadmMode].AsChoice();
			// The program counts as adaptive only when the mode is still its default choice.
			Boolean isAdaptive = modeChoice.Value == modeChoice.DefaultChoice;

			Boolean applyOmniThreshold = mcadmProgram[OmniThresholdAppliesToFixedDirectionalMic].AsBool();

			Decimal adaptingTimeConstant = mcadmProgram[AdaptionTimeConstant_s].GetDecimal();
			Decimal compensatingFilterCutoffFrequency = mcadmProgram[CompensatingFilterCutoffFrequency_Hz].GetDecimal();

            var channelData = mcadmProgram[Channels] as PropertyGroup;

            // Times above 1 s use the V2 record with a 14-bit field: 1.5 s packs as 1500 ms, which
            // needs more than 10 bits (max 1023), while exactly 1 s packs as 1000 and still fits
            // the V1 layout.
            var recordIdentifier = adaptingTimeConstant > 1 ? RecordDataIdV2 : RecordDataId;

            bitPacker.AddValue(isAdaptive ? 1 : 0, 1); // GoDMC_ON, s13A_EnableDDMUpdate
			bitPacker.AddValue(applyOmniThreshold ? 1 : 0, 1); // add omni threshold to fixed, s13b_DMC_PATH_select
			bitPacker.AddValue((Int32)CommonMath.StandardRound(adaptingTimeConstant * 1000, 0), GetAdaptionTimeBitLength(recordIdentifier));
			bitPacker.AddValue((Int32)CommonMath.StandardRound(compensatingFilterCutoffFrequency, 0), GetFilterCutoffBitLength(recordIdentifier));

			// The count is limited to 1–255 because it is written into an 8-bit field below.
			Int32 numberOfChannels = channelData.Count();
			if (numberOfChannels < 1 || numberOfChannels > Byte.MaxValue)
				throw new InvalidOperationException("Unexpected number of defined channels");

			bitPacker.AddValue(channelData.Count(), 8);

			foreach (var channel in channelData)
			{
				// Each channel contributes a 4-bit pattern index, an 8-bit threshold, and an 8-bit
				// mic delay when that property exists.
				var fixedPolarPattern = (PolarPatternChoice)channel[FixedPolarPattern].AsChoice().Value;

				Decimal overrideThreshold = channel[OmniThreshold_dBSPL].GetDecimal();

				// polar pattern index 
				bitPacker.AddValue(fixedPolarPattern.Index, 4);
				bitPacker.AddValue((Int32)CommonMath.StandardRound(overrideThreshold, 0), 8);

				// This bumps the DDMC data size by 1 byte per channel, 24 kb of fitting
				// table to 48 kb. FSE's are rarely being developed with 24 kb. 
			    if (channel.HasChildPropertyItem(MicDelay_us))
			    {
			        // Whether this field exists depends only on the channel's properties, so
			        // reading must see the same channel layout to stay aligned.
			        Decimal micDelay = channel[MicDelay_us].GetDecimal();
			        bitPacker.AddValue((Int32)CommonMath.StandardRound(micDelay, 0), 8);
			    }
			}

			// The 24 passed here matches the value given to GetUnpacker, so packing and unpacking
			// stay consistent.
			return new FittingTableItem(recordIdentifier, bitPacker.GetPackedData(24));
		}

        /// <summary>
        /// Based on the tool spreadsheet, header v2 has 14 bits adaptation time in ms, v1 10 bits (spec documents say 12, but 12 is the filter cutoff)
        /// </summary>
        private static Int32 GetAdaptionTimeBitLength(Int32 recordIdentifier)
        {
            if (recordIdentifier == RecordDataIdV2)
                return 14;

            return 10;
        }

	    private static Int32 GetFilterCutoffBitLength(Int32 recordIdentifier)
	    {
	        // The cutoff field is 12 bits for both record ids.
	        return 12;
	    }

	    public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
		{
			// The first record carrying either id is used, and its id later selects the adaption
			// time width.
			var fittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == RecordDataId || x.RecordId == RecordDataIdV2);

			if (fittingTableItem?.RecordData == null)
				return;

			var bitUnpacker = bitPackerFactory.GetUnpacker(fittingTableItem.RecordData, 24, hasHeader: true);

			SetPropertyValuesFromRecordData(program, fittingTableItem.RecordId, bitUnpacker);

            // Runs only after the values are restored; it throws if the input module offers no
            // MCADM choice.
            SetInputModuleChoice(program);
		    
		}

        /// <summary>
        /// If the table is read, set the InputMode to DDMC
        /// </summary>
        private static void SetInputModuleChoice(PropertyItem program)
        {
            var inputModule = program[PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice();

            var choiceToSet = inputModule.Choices.FirstOrDefault(x => x.ChoiceIdentifier.Equals(PropertyItemIds.MCADM.McadmPropertyItemIds.McadmModule));

            if (choiceToSet == null)
                throw new InvalidOperationException("Could not set InputModule from FittingTable. InputModule does not contain choice for " + PropertyItemIds.MCADM.McadmPropertyItemIds.McadmModule);

            inputModule.Value = choiceToSet;

        }

		private void SetPropertyValuesFromRecordData(PropertyItem program, Int32 recordId, IVariableBitValuesUnpacker bitUnpacker)
		{
			var mcadmProgram = program[McadmModule];

			// Fields must be read in the order GetFittingTableItem wrote them, or every later
			// value shifts.
			Boolean isAdaptive = Convert.ToBoolean(bitUnpacker.RetrieveBitsAsValue(1)); // GoDMC_ON
			Boolean applyOmniThreshold = Convert.ToBoolean(bitUnpacker.RetrieveBitsAsValue(1)); // Add 10dB to fixed

            // The raw value is in milliseconds: 1500 becomes 1.5 s.
            Decimal adaptingTimeConstant = (0.001m) * bitUnpacker.RetrieveBitsAsValue(GetAdaptionTimeBitLength(recordId));
			Int32 filterCutoffConstant = bitUnpacker.RetrieveBitsAsValue(GetFilterCutoffBitLength(recordId));
            
            mcadmProgram[McadmMode].SetByChoice(isAdaptive ? DdmModeChoice.AdaptiveDirectionalMic : DdmModeChoice.FixedDirectionalMic);
			mcadmProgram[OmniThresholdAppliesToFixedDirectionalMic].SetBool(applyOmniThreshold);
			mcadmProgram[AdaptionTimeConstant_s].SetDecimal(adaptingTimeConstant);
			mcadmProgram[CompensatingFilterCutoffFrequency_Hz].SetDecimal(filterCutoffConstant);

			Int32 numberOfChannels = bitUnpacker.RetrieveBitsAsValue(8);
			PropertyGroup channelData = mcadmProgram[Channels] as PropertyGroup;

			// A mismatch would misalign the per-channel fields, so it throws instead of partially
			// applying them.
			if (channelData.Count() != numberOfChannels)
				throw new InvalidOperationException("The recorded number of channels does not match the available channels properties");

			foreach (var channel in channelData)
			{
				Int32 fixedPolarPatternIndex = bitUnpacker.RetrieveBitsAsValue(4);
				Int32 overrideThreshold = bitUnpacker.RetrieveBitsAsValue(8);

				// Just like above, this bit count changes here too.
				if (channel.HasChildPropertyItem(MicDelay_us))
				{
				    // The mic delay is read before the pattern is applied, but it is still the
				    // third field of the channel, matching the write order.
				    Int32 micDel = bitUnpacker.RetrieveBitsAsValue(8);
				    channel[MicDelay_us].SetDecimal(micDel);
				}
				// The 4-bit index is used directly as a position in AllChoices, mirroring the
				// Index written at pack time.
				channel[FixedPolarPattern].AsChoice().SetByChoice(PolarPatternChoice.AllChoices[fixedPolarPatternIndex]);
				channel[OmniThreshold_dBSPL].SetDecimal(overrideThreshold);
			}
		}
	}
}
