/*
 * Declares the MTS module, which is active only when the firmware reports module 17 at index 0
 * with a version passing IsWithin(1, 1). Each member checks IsMtsSupported, so other firmware gets
 * no consumed module, no actions and no calibration IDs. When supported, it builds a stimulate
 * action that shares the firmware's FftBins, plus a stop action.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.MTS
{
	using System.Collections.Generic;
	using PropertyItems;
    using Utilities;

    internal class WolverineMtsModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int WolverineMtsModuleNumber = 17;

	    public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
	    {
			if (!IsMtsSupported(firmwareInfo))
			{
				return NoModulesConsumed;
			}
			
			return new[] { WolverineMtsModuleNumber };
	    }
	
		public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
		{
		    // No properties are contributed; callers receive null rather than an empty group.
		    return null;
		}
	
		public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
		{
            var actions = new List<EulearAction>();

		    var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
			if (IsMtsSupported(firmwareInfo))
			{
                actions.Add(new WolverineMtsStimulateAction(firmwareInfo.CreateFftBins()));
			    actions.Add(new WolverineMtsStopAction());
		    }

            return actions;
	    }

		public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
		{
			if (IsMtsSupported(firmwareInfo))
			{
				// These IDs are requested only when MTS is supported; the stimulate action reads a
				// calibration group for its level word.
				return new[]
				{
					3,
					1,
				};
			}
			
			return NoCalibrationIdsRequired;
		}

		private static bool IsMtsSupported(FirmwareInfo firmwareInfo)
		{
			var mtsModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(WolverineMtsModuleNumber, 0);
			return mtsModuleInfo != null && mtsModuleInfo.ModuleVersion.IsWithin(1, 1);
		}
	}
}
