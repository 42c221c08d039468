/*
 * Plugs the usage-logging firmware module (module 15) into the framework. Its properties are an
 * enabled flag, a total time, an activation count and one time value per program. It also creates
 * a single read action that fills those values from the device. Support is checked the same way in
 * each override. The program count and logging period come from the firmware info and are passed
 * to the read action, which must fill a tree built with the same program count.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Wolverine.UsageLogging
{
	internal class WolverineUsageLoggingModuleDefinition : BaseModuleDefinitionImpl
	{
		/// <summary>
		/// Module number passed to the firmware lookup, both for reporting consumption and for the
		/// support check.
		/// </summary>
		private const int WolverineUsageLoggingModuleNumber = 15;

		public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
		{
			if (!IsUsageLoggingSupported(firmwareInfo))
			{
				return NoModulesConsumed;
			}
			return new []{ WolverineUsageLoggingModuleNumber };
		}

		public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
		{
			FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;

			if (!IsUsageLoggingSupported(firmwareInfo))
			{
				return NoProperties;
			}

			// The enabled flag starts as False until a read sets it from the device.
			ChoicePropertyItem isEnabled = new ChoicePropertyItem(PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.Enabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False);
			NumericPropertyItem totalTime_mins = new NumericPropertyItem(PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.TotalTime_mins);
			NumericPropertyItem activationCount = new NumericPropertyItem(PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.ActivationCount);
			PropertyGroup programTimes = CreateProgramTimesGroup(firmwareInfo.NumPrograms);

			PropertyItem[] usageLoggingProperties = {isEnabled, totalTime_mins, activationCount, programTimes};
			return new PropertyGroup(PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.UsageLoggingModule, usageLoggingProperties);
		}

		/// <summary>
		/// The read action captures NumPrograms and LoggingPeriodMinutes at creation time. It must
		/// agree with the program-time items built in CreateProperties.
		/// </summary>
		public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
		{
			List<EulearAction> actions = new List<EulearAction>();

			FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
			if (IsUsageLoggingSupported(firmwareInfo))
			{
				int numPrograms = firmwareInfo.NumPrograms;
				int loggingPeriodMinutes = firmwareInfo.LoggingPeriodMinutes;

				actions.Add(new WolverineUsageLoggingReadAction(numPrograms, loggingPeriodMinutes));
			}

			return actions;
		}

		public override IEnumerable<string> GetTags()
		{
			return new[] { StandardTags.LoggingModule };
		}

		/// <summary>
		/// Supported only when the lookup for module 15 (with second argument 0) finds an entry and
		/// its version passes the (1, 1) IsWithin check.
		/// </summary>
		private static bool IsUsageLoggingSupported(FirmwareInfo firmwareInfo)
		{
			var firmwareModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(WolverineUsageLoggingModuleNumber, 0);
			return firmwareModuleInfo != null && firmwareModuleInfo.ModuleVersion.IsWithin(1, 1);
		}

		/// <summary>
		/// Items are named "0" to numPrograms − 1, which is how the read action finds them by
		/// string index. With zero programs, the group is empty.
		/// </summary>
		private PropertyGroup CreateProgramTimesGroup(int numPrograms)
		{
			var programTimes = new List<PropertyItem>();
			for (int programIndex = 0; programIndex < numPrograms; programIndex++)
			{
				programTimes.Add(new NumericPropertyItem(programIndex.ToString()));
			}
			return new PropertyGroup(PropertyItemIds.UsageLogging.UsageLoggingPropertyItemIds.ProgramTimes_mins, programTimes);
		}
	}
}
