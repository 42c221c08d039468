/*
 * Decides, from the firmware's module table, whether the CAS acclimatisation logging module is
 * present and, if it is, builds a default property group and a read and write action bound to the
 * matching base command number. Each public entry point re-runs GetSupportedModuleNumbers, so
 * properties, actions and consumed module numbers all follow one rule: a known module number whose
 * module info exists and passes IsWithin(1, 1). When no number qualifies, the empty NoProperties
 * and NoActions results are returned instead.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.CASAcclimatisation
{
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CASAcclimatisation;
	using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

	internal class EzairoCasAcclimatisationModuleDefinition: BaseModuleDefinitionImpl
    {
	    // Module Number => Base Command Number
	    private static readonly Dictionary<int, int> KnownModuleCommandDictionary = new Dictionary<int, int>{
		    {
			    67, 65
		    },
		    {
			    2052, 132
		    }
	    };

	    /// <summary>
	    /// Returns the same numbers that qualify for properties and actions, so the module is
	    /// consumed only when it is also supported.
	    /// </summary>
	    public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
	    {
		    return GetSupportedModuleNumbers(firmwareInfo);
	    }

	    public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
	    {
		    var supportedModuleNumbers = GetSupportedModuleNumbers(moduleDefinitionParams.FirmwareInfo);
		    return supportedModuleNumbers.Any() ? CreateProperties() : NoProperties;
	    }

	    public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
	    {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
		    var supportedModuleNumbers = GetSupportedModuleNumbers(firmwareInfo);
		    if (!supportedModuleNumbers.Any())
		    {
			    return NoActions;
		    }

		    // If both known modules qualify, only the first key the query yields is used. The
		    // lookup below cannot miss, because the query draws its numbers from this table's
		    // keys.
		    var moduleNumber = supportedModuleNumbers.First();
		    var moduleCommandNumber = KnownModuleCommandDictionary[moduleNumber];

		    // Both actions receive the same base command number and firmware logging period. The
		    // write action also needs the FFT bin count and sample rate to split the bins into
		    // frequency bands.
		    return new EulearAction[]
		    { 
			    new EzairoCasAcclimatisationReadAction(moduleCommandNumber, firmwareInfo.LoggingPeriodMinutes),
				new EzairoCasAcclimatisationWriteAction(moduleCommandNumber, firmwareInfo.NumberOfFftBins, (decimal)firmwareInfo.SampleRateHz, firmwareInfo.LoggingPeriodMinutes)
		    };
	    }

	    public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
	    {
		    return NoCalibrationIdsRequired;
	    }

	    public override IEnumerable<string> GetTags()
	    {
		    return new[] { StandardTags.LoggingModule };
	    }

	    /// <summary>
	    /// 2419200 s is 28 days. Remaining time equal to total makes the current level start at 0.
	    /// The gain deltas 0, -1 and -2 dB lie inside the -60..0 dB range that the submit command
	    /// validates.
	    /// </summary>
	    private static PropertyGroup CreateProperties()
	    {
		    var acclimatisationProperties = new PropertyItem[]
		    {
			    new ChoicePropertyItem(CasAcclimatisationPropertyItemIds.Enabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False),
			    new ChoicePropertyItem(CasAcclimatisationPropertyItemIds.FreezeAcclimatisation, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False),
			    new NumericPropertyItem(CasAcclimatisationPropertyItemIds.TotalDuration_s) { Value = 2419200 },
			    new NumericPropertyItem(CasAcclimatisationPropertyItemIds.RemainingTime_s) {Value = 2419200 },
			    new NumericPropertyItem(CasAcclimatisationPropertyItemIds.LowFrequencyChannelsInitialGainDelta_dB) { Value = 0 },
			    new NumericPropertyItem(CasAcclimatisationPropertyItemIds.MediumFrequencyChannelsInitialGainDelta_dB) { Value = -1 },
			    new NumericPropertyItem(CasAcclimatisationPropertyItemIds.HighFrequencyChannelsInitialGainDelta_dB) { Value = -2 }
		    };

		    return new PropertyGroup(CasAcclimatisationPropertyItemIds.CasAcclimatisationModule, acclimatisationProperties);
	    }

		private static IEnumerable<int> GetSupportedModuleNumbers(FirmwareInfo firmwareInfo)
	    {
		    // This is a deferred LINQ query, re-evaluated on each enumeration. As a result, Any()
		    // and First() in CreateActions each query the firmware info again.
		    return from n in KnownModuleCommandDictionary.Keys
				where firmwareInfo.GetModuleInfoIfExistsFor(n) is var functionalityModuleInfo &&
					functionalityModuleInfo != null && functionalityModuleInfo.ModuleVersion.IsWithin(1, 1)
				select n;
	    }
	}
}
