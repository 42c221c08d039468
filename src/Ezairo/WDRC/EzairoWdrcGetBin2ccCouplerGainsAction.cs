/*
 * Reads one block of per-bin level values from the device for a chosen program and turns each bin
 * into a whole-dB coupler gain, returned as one numeric collection property. DoAction clones the
 * action parameters for the program named by ProgramIndexToUse. It then reads NumFftBins
 * sign-extended values and combines each with that program's input cal, gain adjust, output cal
 * and a platform output-gain constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
	internal class EzairoWdrcGetBin2ccCouplerGainsAction : EulearAction
	{
		public int NumFftBins { get; private set; }
		public int MaxNumPrograms { get; private set; }

		public EzairoWdrcGetBin2ccCouplerGainsAction(int numFftBins, int maxNumPrograms)
		{
			NumFftBins = numFftBins;
			MaxNumPrograms = maxNumPrograms;
		}

		/// <summary>
		/// For each bin the formula is 6.02 × raw / 65536 + (inputCal − gainAdjust) + outputCal +
		/// PlatformSpecificOutputGain, rounded to zero decimals. For example, a raw value of 32768
		/// contributes 3.01 dB. Each calibration list must hold at least NumFftBins entries, or the
		/// List indexer throws ArgumentOutOfRangeException.
		/// </summary>
		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			EulearActionParams eulearActionParamsForProgramToUse = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, WdrcGetBin2ccCouplerGainsActionIds.ProgramIndexToUse, MaxNumPrograms);

			// This read uses a different register from the bin-inputs action; both read NumFftBins
			// values.
			var binInputLevelValues = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(eulearActionParamsForProgramToUse.ConnectionAgent, 0x8110B2, NumFftBins).ToList();

			var binInputCals = eulearActionParamsForProgramToUse.Scheme2FrontInputCal(false).Select(p => p.Y).ToList();
			var binOutputCals = eulearActionParamsForProgramToUse.Scheme2OutputCal(false).Select(p => p.Y).ToList();
			var gainAdjusts = eulearActionParamsForProgramToUse.GetGainAdjusts().ToList();
			var bin2ccCouplerGains_dB = new List<decimal>();

			// see Ezair_HAL_Test_1_3_14.m for all the relevant formulas
			for (int bin = 0; bin < NumFftBins; bin++)
			{
				decimal binInputLevelValue = binInputLevelValues[bin];
				decimal binInputCal = binInputCals[bin];
				decimal gainAdjust = gainAdjusts[bin];
				decimal binOutputCal = binOutputCals[bin];

				decimal get2ccValue = 6.02m * binInputLevelValue / 65536 +
				                      (binInputCal - gainAdjust) +
				                      binOutputCal +
				                      EzairoConstants.PlatformSpecificOutputGain;

				bin2ccCouplerGains_dB.Add(CommonMath.StandardRound(get2ccValue, 0));
			}

			var result = new NumericCollectionPropertyItem(WdrcGetBin2ccCouplerGainsActionIds.Out.Bin2ccCouplerGains_dB);
			result.Values.AddRange(bin2ccCouplerGains_dB);

			return new PropertyItem[]{result};
		}

		/// <summary>
		/// Declares ProgramIndexToUse as the only parameter, with a default of 0.
		/// </summary>
		public override PropertyGroup CreateActionDefinition()
		{
			var actionParameters = new PropertyItem[]
			{
				new NumericPropertyItem(WdrcGetBin2ccCouplerGainsActionIds.ProgramIndexToUse) { Value = 0 },
			};

			return new PropertyGroup(WdrcGetBin2ccCouplerGainsActionIds.Action, actionParameters);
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
