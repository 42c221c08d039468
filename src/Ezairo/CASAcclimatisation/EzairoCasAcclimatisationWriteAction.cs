/*
 * Sends the CAS acclimatisation settings held in the device's property model to the device.
 * DoAction reads the seven settings from the LoggingModules group and converts them to whole
 * seconds and decibels. It passes them, with the FFT bin count, sample rate and logging interval
 * stored at construction, to the submit command and validates them. It then sends the resulting
 * command id with its data words widened to long and passed through PadOrTruncate with length 16
 * and fill 0.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.CASAcclimatisation
{
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CASAcclimatisation;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
    using TorreVik.Eulear.Utilities;

    internal class EzairoCasAcclimatisationWriteAction: EulearAction
	{
	    private readonly int baseCommandNumber;
		/// <summary>
		/// These firmware values are captured once, when the module definition creates the action,
		/// and are reused by every later DoAction call.
		/// </summary>
		public EzairoCasAcclimatisationWriteAction(int baseCommandNumber, int numFftBins, decimal sampleRate, int loggingPeriodMinutes)
		{
		    this.baseCommandNumber = baseCommandNumber;
		    NumFftBins = numFftBins;
			SampleRate = sampleRate;
		    LoggingPeriodMinutes = loggingPeriodMinutes;
		}

		public int NumFftBins { get; private set; }
		public decimal SampleRate { get; private set; }
		public int LoggingPeriodMinutes { get; private set; }

		public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			var connectionAgent = eulearActionParams.ConnectionAgent;
			var casAcclimatisationSubmitCommandData = GetSubmitCommandData(eulearActionParams);
			connectionAgent.SendData(casAcclimatisationSubmitCommandData.CommandId, casAcclimatisationSubmitCommandData.Data.Select(x => (long)x).PadOrTruncate(16, 0L));

			return EmptyActionResult;
		}

		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(CasAcclimatisationWriteActionIds.Action);
		}
		public override IEnumerable<string> GetTags()
		{
			return StandardTags.EmptyTags;
		}
		public override bool IsPublic()
		{
			return true;
		}

		private EzairoCasAcclimatisationSubmitCommand.CasAcclimatisationSubmitCommandData GetSubmitCommandData(EulearActionParams eulearActionParams)
		{
			var casAcclimatisationModule = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.LoggingModules][CasAcclimatisationPropertyItemIds.CasAcclimatisationModule];
			bool enabled = casAcclimatisationModule[CasAcclimatisationPropertyItemIds.Enabled].AsBool();
			bool freezeAcclimatisation = casAcclimatisationModule[CasAcclimatisationPropertyItemIds.FreezeAcclimatisation].AsBool();
			// The explicit decimal-to-int casts drop any fractional part; for example, 2419200.9 s
			// becomes 2419200. A value outside the int range throws an OverflowException.
			var totalDurationSeconds = (int)casAcclimatisationModule[CasAcclimatisationPropertyItemIds.TotalDuration_s].GetDecimal();
			var remainingTimeSeconds = (int)casAcclimatisationModule[CasAcclimatisationPropertyItemIds.RemainingTime_s].GetDecimal();
			var initialGainDeltaForLowFreqChannelsDb = (int)casAcclimatisationModule[CasAcclimatisationPropertyItemIds.LowFrequencyChannelsInitialGainDelta_dB].GetDecimal();
			var initialGainDeltaForMediumFreqChannelsDb = (int)casAcclimatisationModule[CasAcclimatisationPropertyItemIds.MediumFrequencyChannelsInitialGainDelta_dB].GetDecimal();
			var initialGainDeltaForHighFreqChannelsDb = (int)casAcclimatisationModule[CasAcclimatisationPropertyItemIds.HighFrequencyChannelsInitialGainDelta_dB].GetDecimal();

			// The logging period is converted to seconds here. Validate runs before the data is
			// built, so an invalid setting throws before SendData is reached.
			var submitCommandData = new EzairoCasAcclimatisationSubmitCommand(NumFftBins, SampleRate, LoggingPeriodMinutes * 60, enabled, freezeAcclimatisation, totalDurationSeconds, remainingTimeSeconds, initialGainDeltaForLowFreqChannelsDb, initialGainDeltaForMediumFreqChannelsDb, initialGainDeltaForHighFreqChannelsDb);
			submitCommandData.Validate();
			return submitCommandData.CreateSubmitCommandData(baseCommandNumber);
		}
	}
}
