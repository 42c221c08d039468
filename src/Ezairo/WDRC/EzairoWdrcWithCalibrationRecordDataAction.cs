/*
 * Converts a program's WDRC settings to and from a packed bit record that is stored in a fitting
 * table under record id 18. GetFittingTableItem walks the program's WDRC module and writes the
 * general settings and then each active channel through a bit packer. SetFromFittingTable finds
 * that record and reads the same fields back, in the same order, through an unpacker, writing them
 * into the tree. Field widths come from the tree (the knee point slots of channel 0) and from
 * FftBins, not from the stream, so both sides need the same tree shape and bin count. Attack and
 * release times travel as indices into WdrcTimeConstantTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
	// Responsible for encoding/decoding WDRC properties between WDRC_Description/WDRC_Data and the associated property item tree
	class EzairoWdrcWithCalibrationRecordDataAction : RecordDataAction
	{
		/// <summary>
		/// Tags the item built on encode and is the key used to find the entry on decode.
		/// </summary>
		private const int EzairoWdrcRecordId = 18;

		/// <summary>
		/// Width of every time constant index written or read, so indices range from 0 to 127.
		/// </summary>
		private const int NumBitsForTimeConstantIndex = 7;
		/// <summary>
		/// Lower end of the range used to size the active knee point count field, matching the
		/// minus one on encode and plus one on decode.
		/// </summary>
		private const int MinNumActiveKneePoints = 1;
		/// <summary>
		/// Two bits hold counts from 0 to 3, which is why GetFittingTableItem rejects more than 3
		/// active knee points.
		/// </summary>
		private const int NumBitsForInputKneePointCount = 2;
		private readonly VariableBitValuePackerFactory bitPackerFactory;

		/// <summary>
		/// The bin count from fftBins sets the width of the start bin and channel count fields, so
		/// encoder and decoder must be built with the same bins.
		/// </summary>
		public EzairoWdrcWithCalibrationRecordDataAction(FftBins fftBins, VariableBitValuePackerFactory bitPackerFactory)
		{
			FftBins = fftBins;
			this.bitPackerFactory = bitPackerFactory;
		}

		public FftBins FftBins { get; private set; }

		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(PropertyItemIds.WDRC.WdrcRecordDataActionIds.Action);
		}

		public override FittingTableItem GetFittingTableItem(PropertyItem program)
		{
			PropertyItem wdrcModule = program[PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule];
			// Guards the 2-bit per-channel knee point count fields, which cannot hold 4 or more.
			if((int)wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel].GetDecimal() > 3)
			{
				throw new InvalidOperationException("Current WDRC RecordData format does not support more than 3 Active KneePoints");
			}
			// The true flag here and the 24 passed to GetPackedData must match the GetUnpacker
			// arguments in SetFromFittingTable, or the decoder reads a different bit layout.
			IVariableBitValuesPacker bitPacker = bitPackerFactory.GetPacker(true);
			EncodeGeneralModuleSettings(bitPacker, wdrcModule);
			EncodeActiveChannels(bitPacker, wdrcModule);

			return new FittingTableItem(EzairoWdrcRecordId, bitPacker.GetPackedData(24));
		}

		public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
		{
			// Only the first entry with this id is used; when there is none, the method throws
			// rather than leaving the program unchanged.
			FittingTableItem wdrcEntry = fittingTableItems.FirstOrDefault(x => x.RecordId == EzairoWdrcRecordId);
			if(wdrcEntry == null)
			{
				throw new InvalidOperationException("Cannot set WDRC RecordData from FittingTable. FittingTable does not contain entry for WDRC RecordData");
			}

			PropertyItem wdrcModule = program[PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule];
			var bitUnpacker = bitPackerFactory.GetUnpacker(wdrcEntry.RecordData, 24, true);
			// General settings must be decoded first, because they store
			// NumberOfActiveKneePointsPerChannel, which DecodeActiveChannels then reads to know
			// how many knee point indices each channel holds.
			DecodeGeneralModuleSettings(bitUnpacker, wdrcModule);
			DecodeActiveChannels(bitUnpacker, wdrcModule);	
		}

		private void EncodeGeneralModuleSettings(IVariableBitValuesPacker bitPacker, PropertyItem wdrcModule)
		{
			// 1 bit: WDRC enabled/disable (not exposed, always enabled)
			bitPacker.AddValue(1, 1);	// WDRC always enabled

			// 1 bit: Enable/Disable Output limiting
			bitPacker.AddValue(wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingEnabled].AsBool() ? 1 : 0, 1);
			// NumActiveKneePoints. Number of bits is calc'd by checking the number of KPs in first channel
			int numActiveKps = GetActiveNumberOfKneePoints(wdrcModule);
			// The width is taken from the number of knee point slots in channel 0, not from the
			// active count, so the decoder can compute the same width before reading anything.
			int numBitsRequiredToRepresent = CalcNumBitsRequiredToRepresentNumActiveKneePoints(GetMaxNumberOfKneePoints(wdrcModule));
			// The count is stored minus one, so 1 to max fits in the range from 0: with 3 active
			// knee points the value written is 2.
			bitPacker.AddValue(numActiveKps - 1, numBitsRequiredToRepresent);
		}


		private void EncodeActiveChannels(IVariableBitValuesPacker bitPacker, PropertyItem wdrcModule)
		{
			// Start bins and the channel count share this width, which never drops below 6 bits.
			int numBitsRequiredToRepresentBinNums = CalcNumBitsRequiredToRepresentBinIndexOrBinCount();
			int numBitsForChannelStartBins = numBitsRequiredToRepresentBinNums;

			int numActiveChannels = (int)wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels].GetDecimal();
			// The channel count is written with the bin number width, so the decoder must read it
			// with the same width before any channel data.
			bitPacker.AddValue(numActiveChannels, numBitsForChannelStartBins);

			int numActiveKneePoints = GetActiveNumberOfKneePoints(wdrcModule);
			for(int i = 0; i < numActiveChannels; ++i)
			{
				// Channels are addressed by index strings "0", "1" and so on. With 3 active knee
				// points, each channel adds the start bin bits plus 14 expander bits, 2 + 21
				// attack bits, 2 + 21 release bits and 14 output limiting bits, which is 74 bits
				// on top of the start bin.
				PropertyItem wdrcChannel = wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels][i.ToString()];
				bitPacker.AddValue((int)wdrcChannel[PropertyItemIds.WDRC.WdrcPropertyItemIds.StartBin].GetDecimal(), numBitsRequiredToRepresentBinNums);
				EncodeExpanderForChannel(bitPacker, wdrcChannel);
				EncodeActiveInputKneePointsForChannel(bitPacker, wdrcChannel, numActiveKneePoints);
				EncodeOutputLimitingKneePointForChannel(bitPacker, wdrcChannel);
			}
		}

		private void EncodeExpanderForChannel(IVariableBitValuesPacker bitPacker, PropertyItem channel)
		{
			bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderAttack_ms].GetDecimal()), NumBitsForTimeConstantIndex);
			bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderRelease_ms].GetDecimal()), NumBitsForTimeConstantIndex);
		}

		// Thresholds not sent to device (ordinal from emulator code)
		private void EncodeActiveInputKneePointsForChannel(IVariableBitValuesPacker bitPacker, PropertyItem channel, int numActiveKps)
		{
			var kpThresholds = new List<int>();
			var kpAttackTimes = new List<decimal>();
			var kpReleaseTimes = new List<decimal>();
			var kpCompressionRatios = new List<decimal>();
			for(int i = 0; i < numActiveKps; ++i)
			{
				PropertyItem kp = channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints][i.ToString()];
				kpThresholds.Add((int)kp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Threshold_dBSPL].GetDecimal());
				kpAttackTimes.Add(kp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Attack_ms].GetDecimal());
				kpReleaseTimes.Add(kp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Release_ms].GetDecimal());
				kpCompressionRatios.Add(kp[PropertyItemIds.WDRC.WdrcPropertyItemIds.CompressionRatio].GetDecimal());
			}

			// # of Active KPs for attack time constants
			bitPacker.AddValue(numActiveKps, NumBitsForInputKneePointCount); 
			// Layout is a count, then all attack indices, then a second count, then all release
			// indices; both loops run numActiveKps times because the lists hold one entry per
			// active knee point.
			foreach(var attackTimeMs in kpAttackTimes)
			{
				bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(attackTimeMs), NumBitsForTimeConstantIndex); // 7 bits to hold the table index
			}
			// # of Active KPs for release time constants 
			bitPacker.AddValue(numActiveKps, NumBitsForInputKneePointCount);
			foreach(var releaseTimeMs in kpReleaseTimes)
			{
				bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(releaseTimeMs), NumBitsForTimeConstantIndex); // 7 bits to hold the table index
			}
		}
		
		private void EncodeOutputLimitingKneePointForChannel(IVariableBitValuesPacker bitPacker, PropertyItem channel)
		{
			PropertyItem outputLimitingKp = channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingKneePoint];
			bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(outputLimitingKp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Attack_ms].GetDecimal()), NumBitsForTimeConstantIndex);
			bitPacker.AddValue(WdrcTimeConstantTable.GetTableIndex(outputLimitingKp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Release_ms].GetDecimal()), NumBitsForTimeConstantIndex);
		}

		private void DecodeGeneralModuleSettings(IVariableBitValuesUnpacker bitUnpacker, PropertyItem wdrcModule)
		{
			// The enabled bit is read only to advance the stream; nothing in the tree is set from
			// it.
			bitUnpacker.RetrieveBitsAsValue(1);	// WDRC always enabled
			var outputLimitingEnabled = bitUnpacker.RetrieveBitsAsValue(1) != 0;
			var numBitsRequiredToRepresent = CalcNumBitsRequiredToRepresentNumActiveKneePoints(GetMaxNumberOfKneePoints(wdrcModule));
			// Adds back the one subtracted on encode: a stored 2 becomes 3 active knee points.
			var numActiveKneePoints = bitUnpacker.RetrieveBitsAsValue(numBitsRequiredToRepresent) + 1;

			wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingEnabled].SetBool(outputLimitingEnabled);
			wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel].SetDecimal(numActiveKneePoints);
		}

		private void DecodeActiveChannels(IVariableBitValuesUnpacker bitUnpacker, PropertyItem wdrcModule)
		{
			int numActiveKps = GetActiveNumberOfKneePoints(wdrcModule);
			int numBitsRequiredToRepresentBinNums = CalcNumBitsRequiredToRepresentBinIndexOrBinCount();
			int numBitsForChannelStartBins = numBitsRequiredToRepresentBinNums;

			// The channel count is read with the bin number width, matching EncodeActiveChannels.
			int numActiveChannels = bitUnpacker.RetrieveBitsAsValue(numBitsForChannelStartBins);
			wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels].SetDecimal(numActiveChannels);
			for(int i = 0; i < numActiveChannels; ++i)
			{
				PropertyItem wdrcChannel = wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels][i.ToString()];
				var startBin = bitUnpacker.RetrieveBitsAsValue(numBitsRequiredToRepresentBinNums);
				wdrcChannel[PropertyItemIds.WDRC.WdrcPropertyItemIds.StartBin].SetDecimal(startBin);
				DecodeExpanderForChannel(bitUnpacker, wdrcChannel);
				DecodeActiveInputKneePointsForChannel(bitUnpacker, wdrcChannel, numActiveKps);
				DecodeOutputLimitingKneePointForChannel(bitUnpacker, wdrcChannel);
			}
		}

		private void DecodeExpanderForChannel(IVariableBitValuesUnpacker bitUnpacker, PropertyItem channel)
		{
			var attackTime_ms = WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex));
			var releaseTime_ms = WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex));

			channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderAttack_ms].SetDecimal(attackTime_ms);
			channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderRelease_ms].SetDecimal(releaseTime_ms);
		}

		private void DecodeActiveInputKneePointsForChannel(IVariableBitValuesUnpacker bitUnpacker, PropertyItem channel, int numActiveKps)
		{
			var kpAttackTimes = new List<decimal>();
			var kpReleaseTimes = new List<decimal>();

			// The stored counts only advance the stream. The loops use numActiveKps decoded
			// earlier, so the layout holds only while the stored count equals that value.
			bitUnpacker.RetrieveBitsAsValue(NumBitsForInputKneePointCount); // skip the input kp attack times count
			for(int i = 0; i < numActiveKps; ++i)
			{
				kpAttackTimes.Add(WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex)));
			}

			bitUnpacker.RetrieveBitsAsValue(NumBitsForInputKneePointCount); // skip the input kp release times count
			for(int i = 0; i < numActiveKps; ++i)
			{
				kpReleaseTimes.Add(WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex)));
			}

			// Only attack and release are written back; thresholds and compression ratios already
			// in the tree stay as they were.
			for(int i = 0; i < numActiveKps; ++i)
			{
				PropertyItem kp = channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints][i.ToString()];
				kp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Attack_ms].SetDecimal(kpAttackTimes[i]);
				kp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Release_ms].SetDecimal(kpReleaseTimes[i]);
			}
		}

		private void DecodeOutputLimitingKneePointForChannel(IVariableBitValuesUnpacker bitUnpacker, PropertyItem channel)
		{
			// The output limiting attack index comes before the release index, as in
			// EncodeOutputLimitingKneePointForChannel.
			var outputLimitingKpAttack = WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex));
			var outputLimitingKpRelease = WdrcTimeConstantTable.GetTimeConstant(bitUnpacker.RetrieveBitsAsValue(NumBitsForTimeConstantIndex));
			
			PropertyItem outputLimitingKp = channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingKneePoint];
			outputLimitingKp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Attack_ms].SetDecimal(outputLimitingKpAttack);
			outputLimitingKp[PropertyItemIds.WDRC.WdrcPropertyItemIds.Release_ms].SetDecimal(outputLimitingKpRelease);
		}

		/// <summary>
		/// Counts the knee point slots of channel 0 through LINQ on the PropertyGroup, so channel 0
		/// must exist and its slot count sizes the field for every channel.
		/// </summary>
		private static int GetMaxNumberOfKneePoints(PropertyItem wdrcModule)
		{
			return ((PropertyGroup)wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels]["0"][PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints]).Count();
		}

		private static int GetActiveNumberOfKneePoints(PropertyItem wdrcModule)
		{
			return (int)wdrcModule[PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel].GetDecimal();
		}

		private static int CalcNumBitsRequiredToRepresentNumActiveKneePoints(int maxNumKneePoints)
		{
			return CommonMath.CalcNumBitsRequiredToRepresentRange(MinNumActiveKneePoints, maxNumKneePoints);
		}

		private int CalcNumBitsRequiredToRepresentBinIndexOrBinCount()
		{
			// The floor of 6 keeps the width fixed for small bin counts: if the range calculation
			// gives 5 bits, 6 are still used.
			return Math.Max(CommonMath.CalcNumBitsRequiredToRepresentRange(0, FftBins.NumberOfBins), 6);
		}
	}
}
