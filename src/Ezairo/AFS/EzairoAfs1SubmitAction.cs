/*
 * Builds and sends the AFS submit command for one program. DoAction reads the AFS properties from
 * the property being acted on. It feeds them, with the FFT bin count and sample rate given at
 * construction, into EzairoAfs1Calculator and validates them. It then sends the resulting command
 * through the connection agent, recording it in the ProgramRAM command history. The action is
 * tagged as a program-module submit action and reports itself as not public. The step from
 * properties to calculator is virtual so the version 2 action can pass extra inputs.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.AFS
{
    internal class EzairoAfs1SubmitAction : EulearAction
    {
        public EzairoAfs1SubmitAction(int numFftBins, decimal sampleRate)
        {
            NumFftBins = numFftBins;
            SampleRate = sampleRate;
        }

        public int NumFftBins { get; private set; }
        public decimal SampleRate { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;
            var commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            var command = ValidateAndGetSubmitCommandData(eulearActionParams);
            // The command data goes through PadOrTruncate with length 16 and fill value 0L before
            // it is sent.
            connectionAgent.SendData(command.CommandId, command.Data.PadOrTruncate(16, 0L), commandHistory);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(AfsSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new []{StandardTags.ProgramModuleSubmitAction};
        }

        public override bool IsPublic()
        {
            return false;
        }

        protected virtual EzairoAfs1Calculator.AfsSubCommand ValidateAndGetSubmitCommandData(EulearActionParams eulearActionParams)
        {
            var afsModule = eulearActionParams.PropertyToActOn[AfsPropertyItemIds.AfsModule];

            var enabled = afsModule[AfsPropertyItemIds.Enabled].AsBool();
            var low = (int)afsModule[AfsPropertyItemIds.LowFrequencyHz].GetDecimal();
            var high = (int)afsModule[AfsPropertyItemIds.HighFrequencyHz].GetDecimal();
            var suppressionTime = (int)afsModule[AfsPropertyItemIds.SuppressionTime_s].GetDecimal();
            // The mode choice becomes 1 for One and 2 for any other choice, the same encoding the
            // record-data action writes.
            var mode = ((AfsModeChoice)afsModule[AfsPropertyItemIds.Mode].AsChoice().Value).Equals(AfsModeChoice.One) ? 1 : 2;

            var inputs = new EzairoAfs1Calculator(NumFftBins, SampleRate, enabled, low, high, suppressionTime, mode);
            // Validate is called before GetSubmitCommandData, and so before any data reaches the
            // connection agent in DoAction.
            inputs.Validate();

            return inputs.GetSubmitCommandData();
        }
    }
}
