/*
 * Sends the program's AGCO settings to the device as one submit command logged to the program RAM
 * command history. It reads the module properties, builds an EzairoAgcoCalculator with the sample
 * rate given at construction, and validates before anything is sent. An out-of-range value
 * therefore throws and no data goes out. The action is internal (IsPublic is false) and is tagged
 * as a program-module submit action.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.AGCO
{
	class EzairoAgcoSubmitAction : EulearAction
	{
		/// <summary>
		/// Taken from the firmware when the module definition creates the action, and used to scale
		/// the time-constant words.
		/// </summary>
		public decimal SampleRateHz { get; private set; }

		public EzairoAgcoSubmitAction(decimal sampleRateHz)
		{
			SampleRateHz = sampleRateHz;
		}

		public override IEnumerable<PropertyItems.PropertyItem> DoAction(EulearActionParams eulearActionParams)
		{
			var programRamHistory = eulearActionParams.CommandHistories[TorreVik.Eulear.EulearApi.History.CommandHistoryIds.ProgramRAM];
			var connectionAgent = eulearActionParams.ConnectionAgent;
			var agcoCommandData = CreateAgcoSubmitCommandData(eulearActionParams);

			connectionAgent.SendData(agcoCommandData.CommandId, agcoCommandData.Data, programRamHistory);

			return EmptyActionResult;
		}

		public override PropertyItems.PropertyGroup CreateActionDefinition()
		{
			return new PropertyItems.PropertyGroup(PropertyItems.PropertyItemIds.AGCO.AgcoSubmitActionIds.Action);
		}

		public override IEnumerable<string> GetTags()
		{
			return new[] { StandardTags.ProgramModuleSubmitAction };
		}

		public override bool IsPublic()
		{
			return false;
		}

		EzairoAgcoCalculator.AgcoSubCommand CreateAgcoSubmitCommandData(EulearActionParams eulearActionParams)
		{
			var property = eulearActionParams.PropertyToActOn;
			var agcoprops = property[PropertyItemIds.AGCO.AgcoPropertyItemIds.AgcoModule];

			bool enabled = agcoprops[PropertyItemIds.AGCO.AgcoPropertyItemIds.Enabled].AsBool();
			int threshold =
				(int) agcoprops[PropertyItemIds.AGCO.AgcoPropertyItemIds.Threshold_dBFS].GetDecimal();

			decimal attackTimeConstant =
				agcoprops[PropertyItemIds.AGCO.AgcoPropertyItemIds.AttackTimeConstant_ms].GetDecimal();

			decimal releaseTimeConstant =
				agcoprops[PropertyItemIds.AGCO.AgcoPropertyItemIds.ReleaseTimeConstant_ms].GetDecimal();

			var calculator = new EzairoAgcoCalculator(SampleRateHz, enabled, threshold, attackTimeConstant, releaseTimeConstant);
			// Must run before building the command so invalid settings never reach the device.
			calculator.Validate();
			return calculator.GetSubmitSubCommand();
		}
	}
}
