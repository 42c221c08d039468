/*
 * Reads the CAS acclimatisation state from the device and copies it into the device's property
 * model. DoAction builds an acquire command from the logging period in seconds. It reads as many
 * words as that command asks for from the command id derived from the base command number, and
 * lets the command parse them into typed values. Each value is then written into its matching
 * property item. The action returns no items; its result is the updated properties.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.CASAcclimatisation
{
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CASAcclimatisation;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

	internal class EzairoCasAcclimatisationReadAction: EulearAction
	{
	    private readonly int baseCommandNumber;
		/// <summary>
		/// The base command number comes from the module definition's table for the detected
		/// module. The logging period is kept in minutes and converted only when the command is
		/// built.
		/// </summary>
		public EzairoCasAcclimatisationReadAction(int baseCommandNumber, int loggingPeriodMinutes)
		{
		    this.baseCommandNumber = baseCommandNumber;
		    LoggingPeriodMinutes = loggingPeriodMinutes;
		}

		public int LoggingPeriodMinutes { get; private set; }

		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			var connectionAgent = eulearActionParams.ConnectionAgent;

			// The acquire command takes the period in seconds; for example, 5 minutes becomes 300.
			var command = new EzairoCasAcclimatisationAcquireCommand(LoggingPeriodMinutes * 60);
			// Each word read back is cast to int before the command parses it.
			var rawData = connectionAgent.ReadData(command.GetCommandId(baseCommandNumber), command.GetNumberOfWordsToAcquire()).Select(x => (int) x);
			var readProperties = command.CreateAcquiredProperties(rawData);

			UpdatePropertyItems(eulearActionParams, readProperties);

			return EmptyActionResult;
		}


		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(CasAcclimatisationReadActionIds.Action);
		}
		public override IEnumerable<string> GetTags()
		{
			return StandardTags.EmptyTags;
		}
		public override bool IsPublic()
		{
			return true;
		}

		/// <summary>
		/// Expects the CAS acclimatisation group under the LoggingModules group of the device
		/// properties, holding every item looked up below. The indexers find items by id, so these
		/// ids must match the ones the module definition's CreateProperties creates.
		/// </summary>
		private static void UpdatePropertyItems(EulearActionParams eulearActionParams, EzairoCasAcclimatisationAcquireCommand.AcquiredProperties readProperties)
		{
			var acclimatisationModule = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.LoggingModules][CasAcclimatisationPropertyItemIds.CasAcclimatisationModule];

			var enabledItem = acclimatisationModule[CasAcclimatisationPropertyItemIds.Enabled];
			var freezeAcclimatisationItem = acclimatisationModule[CasAcclimatisationPropertyItemIds.FreezeAcclimatisation];
			var totalDurationItem = acclimatisationModule[CasAcclimatisationPropertyItemIds.TotalDuration_s];
			var remainingTimeItem = acclimatisationModule[CasAcclimatisationPropertyItemIds.RemainingTime_s];
			var initialLowGainDeltaItem = acclimatisationModule[CasAcclimatisationPropertyItemIds.LowFrequencyChannelsInitialGainDelta_dB];
			var initialMediumGainDeltaItem = acclimatisationModule[CasAcclimatisationPropertyItemIds.MediumFrequencyChannelsInitialGainDelta_dB];
			var initialHighGainDeltaItem = acclimatisationModule[CasAcclimatisationPropertyItemIds.HighFrequencyChannelsInitialGainDelta_dB];

			// Flags go in through SetBool and durations and gains through SetDecimal, matching the
			// choice and numeric item types the module definition creates.
			enabledItem.SetBool(readProperties.Enabled);
			freezeAcclimatisationItem.SetBool(readProperties.FreezeAcclimatisation);
			totalDurationItem.SetDecimal(readProperties.TotalDurationInSeconds);
			remainingTimeItem.SetDecimal(readProperties.RemainingTimeInSeconds);
			initialLowGainDeltaItem.SetDecimal(readProperties.InitialGainDeltaForLowFreqChannelsDb);
			initialMediumGainDeltaItem.SetDecimal(readProperties.InitialGainDeltaForMediumFreqChannelsDb);
			initialHighGainDeltaItem.SetDecimal(readProperties.InitialGainDeltaForHighFreqChannelsDb);
		}
	}
}
