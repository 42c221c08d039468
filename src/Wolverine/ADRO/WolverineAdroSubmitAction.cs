/*
 * Submits an ADRO module by computing its parameter blocks and sending them to program RAM.
 * DoAction builds a block calculator from the FFT bins, calibration, gain adjusts, variant and the
 * module's property group. It then sends seven block groups under indices 0 through 6 through one
 * sender tied to the program RAM command history. The action is tagged as a program module submit
 * action and is not public.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
	internal class WolverineAdroSubmitAction : EulearAction
	{
		public int AdroVariant { get; private set; }

		public FftBins FftBins { get; private set; }


		public WolverineAdroSubmitAction(FftBins fftBins, int adroVariant)
		{
			FftBins = fftBins;
			AdroVariant = adroVariant;
		}


		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			var blockCalculator = new WolverineAdroBlockCalculator(FftBins, eulearActionParams.GetCalibrationPropertyGroup(), eulearActionParams.GetGainAdjusts(), AdroVariant, GetAdroPropertyGroup(eulearActionParams));

			// The index passed with each group identifies which block set is sent: MOL, comfort,
			// audibility, max gain, slews, options, then adaptive parameters.
			var blockSender = new WolverineAdroBlockSender(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM]);
			blockSender.SendBlocks(0, blockCalculator.GetMolBlocks());
			blockSender.SendBlocks(1, blockCalculator.GetComfBlocks());
			blockSender.SendBlocks(2, blockCalculator.GetAudBlocks());
			blockSender.SendBlocks(3, blockCalculator.GetMaxGainBlocks());
			blockSender.SendBlocks(4, blockCalculator.GetSlewBlocks());
			blockSender.SendBlocks(5, blockCalculator.GetOptionsBlocks());
			blockSender.SendBlocks(6, blockCalculator.GetAdaptiveParametersBlocks());

			// No property items are changed by this action, so an empty array is returned.
			return new PropertyItem[0];
		}


		private static PropertyGroup GetAdroPropertyGroup(EulearActionParams eulearActionParams)
		{
			// Casts the AdroModule item to a property group.
			return (PropertyGroup)eulearActionParams.PropertyToActOn[CasPropertyItemIds.AdroModule];
		}


		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(CasSubmitActionIds.Action);
		}

		public override IEnumerable<string> GetTags()
		{
			return new string[] 
			{
				StandardTags.ProgramModuleSubmitAction
			};
		}

		public override bool IsPublic()
		{
			return false;
		}
	}
}
