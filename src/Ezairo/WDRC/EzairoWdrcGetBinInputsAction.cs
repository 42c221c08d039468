/*
 * Reads one block of per-bin level values from the device for a chosen program and converts each
 * bin into a whole-dB SPL input level, returned as one numeric collection property. DoAction
 * clones the action parameters for the program named by ProgramIndexToUse. It then reads
 * NumFftBins sign-extended values and subtracts that program's per-bin input cal (less gain
 * adjust) and the FFT gain for the bin count.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
	internal class EzairoWdrcGetBinInputsAction : EulearAction
	{
		public int NumFftBins { get; private set; }
		public int MaxNumPrograms { get; private set; }

		public EzairoWdrcGetBinInputsAction(int numFftBins, int maxNumPrograms)
		{
			NumFftBins = numFftBins;
			MaxNumPrograms = maxNumPrograms;
		}

		/// <summary>
		/// For each bin the formula is 3.01 × raw / 65536 − (inputCal − gainAdjust) − fftGain,
		/// rounded to zero decimals. For example, a raw value of 65536 with an input cal of 20 and
		/// a gain adjust of 5 gives 3.01 − 15 − fftGain.
		/// </summary>
		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			EulearActionParams eulearActionParamsForProgramToUse = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, WdrcGetBinInputsActionIds.ProgramIndexToUse, MaxNumPrograms);

			var binInputLevelValues = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(eulearActionParamsForProgramToUse.ConnectionAgent, 0x8100B2, NumFftBins).ToList();

			var binInputCals = eulearActionParamsForProgramToUse.Scheme2FrontInputCal(false).Select(p => p.Y).ToList();
			var gainAdjusts = eulearActionParamsForProgramToUse.GetGainAdjusts().ToList();
			// Computed once from the bin count, since it does not vary per bin.
			decimal fftGain = EzairoCommonMethods.GetFftGainFor(NumFftBins);
			var binInputLevels_dBSPL = new List<decimal>();
			
			// see Ezair_HAL_Test_1_3_14.m for all the relevant formulas
			for (int bin = 0; bin < NumFftBins; bin++)
			{
				decimal binInputLevelValue = binInputLevelValues[bin];
				decimal binInputCal = binInputCals[bin];
				decimal gainAdjust = gainAdjusts[bin];

				decimal getDspDriverValue = 3.01m * binInputLevelValue / 65536 - 
				                            (binInputCal - gainAdjust) - 
				                            fftGain;

				binInputLevels_dBSPL.Add(CommonMath.StandardRound(getDspDriverValue, 0));
			}

			var result = new NumericCollectionPropertyItem(WdrcGetBinInputsActionIds.Out.BinInputLevels_dBSPL);
			result.Values.AddRange(binInputLevels_dBSPL);

			return new PropertyItem[]{result};
		}

		/// <summary>
		/// Declares ProgramIndexToUse as the only parameter, with a default of 0.
		/// </summary>
		public override PropertyGroup CreateActionDefinition()
		{
			var actionParameters = new PropertyItem[]
			{
				new NumericPropertyItem(WdrcGetBinInputsActionIds.ProgramIndexToUse) { Value = 0 },
			};

			return new PropertyGroup(WdrcGetBinInputsActionIds.Action, actionParameters);
		}

		public override IEnumerable<string> GetTags()
		{
			return StandardTags.EmptyTags;
		}

		public override bool IsPublic()
		{
			return true;
		}
	}
}
