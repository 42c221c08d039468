/*
 * Sends the PowerInModule settings held in the device properties to the device. It collects the
 * enabled flag, the time constant and the channel start bins, and has the write command validate
 * them. Each resulting sub-command is then written in order through a 16-word-block reader/writer
 * bound to the GlobalModuleRAM command history. Because validation runs before the loop, invalid
 * settings throw and nothing is written.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.PowerIn
{
    class EzairoPowerInWriteAction : EulearAction
    {
        public EzairoPowerInWriteAction(int numFftBins, decimal sampleRate)
        {
            NumFftBins = numFftBins;
            SampleRate = sampleRate;
        }

        public int NumFftBins { get; private set; }
        public decimal SampleRate { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;
            var commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];

            var subCommands = GetSubCommands(eulearActionParams);
            // The config sub-command comes first, and the channel bin-count sub-command follows
            // only when the feature is enabled.
            foreach (var ezairoReaderWriter in subCommands)
            {
                // Each sub-command passes its write id and then its matching read id, the same
                // order the read action uses.
                var ezairoReaderWriter16WordBlocks = new EzairoReaderWriter16WordBlocks(18, connectionAgent, commandHistory, ezairoReaderWriter.CommandId, ezairoReaderWriter.CorrespondingReadCommandId);
                ezairoReaderWriter16WordBlocks.Write(0, ezairoReaderWriter.Data);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.PowerIn.PowerInWriteActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private IEnumerable<EzairoPowerInWriteCommand.PowerInWriteSubCommand> GetSubCommands(EulearActionParams eulearActionParams)
        {
            var powerInModule = eulearActionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules][PropertyItemIds.PowerIn.PowerInPropertyItemIds.PowerInModule];
            var powerInEnabled = powerInModule[PropertyItemIds.PowerIn.PowerInPropertyItemIds.Enabled].AsBool();
            var leakyIntegratorTimeConstantms = powerInModule[PropertyItemIds.PowerIn.PowerInPropertyItemIds.LeakyIntegratorTimeConstant_ms].GetDecimal();
            // Start bins are taken in the order the channels group enumerates them and are
            // truncated to int; that order sets which channel each written bin count belongs to.
            var startBins = ((PropertyGroup)powerInModule[PropertyItemIds.PowerIn.PowerInPropertyItemIds.Channels]).Select(x => (int)x[PropertyItemIds.PowerIn.PowerInPropertyItemIds.StartBin].GetDecimal()).ToArray();

            var ezairoPowerInWriteCommand = new EzairoPowerInWriteCommand(NumFftBins, SampleRate, powerInEnabled, leakyIntegratorTimeConstantms, startBins);
            ezairoPowerInWriteCommand.Validate();

            return ezairoPowerInWriteCommand.GetSubmitSubCommands();
        }
    }
}
