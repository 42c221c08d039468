/*
 * Reads the power-in settings back from the device and stores them in the PowerInModule group
 * under GlobalModules. The config words are read and decoded first. Only if they report the
 * feature enabled is a second read made for the per-channel bin counts, which are converted into
 * start bins. NumFftBins and SampleRate are passed to the command so it can turn the stored
 * integrator alpha back into milliseconds. The action returns nothing, and its results exist only
 * in the device properties.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.PowerIn
{
    class EzairoPowerInReadAction : EulearAction
    {
        public EzairoPowerInReadAction(int numFftBins, decimal sampleRate)
        {
            // These must equal the values used when writing, or the decoded time constant will not
            // match what was written.
            NumFftBins = numFftBins;
            SampleRate = sampleRate;
        }

        public int NumFftBins { get; private set; }
        public decimal SampleRate { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.DeviceToActOn;

            var powerInModule = connectionAgent.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules][PropertyItemIds.PowerIn.PowerInPropertyItemIds.PowerInModule];

            var ezairoPowerInReadCommand = new EzairoPowerInReadCommand(NumFftBins, SampleRate);
            EzairoPowerInReadCommand.PowerInReadSubCommand readConfigCommand = ezairoPowerInReadCommand.GetReadConfigCommand();
            IEnumerable<long> readConfigWords = ExecuteReadCommand(eulearActionParams, readConfigCommand);
            EzairoPowerInReadCommand.ConfigSettings configSettings = ezairoPowerInReadCommand.DecodeConfigWords(readConfigWords);
            SetConfigSettingsIntoModuleProperties(powerInModule, configSettings);

            // When disabled, the channel start bins already on the module are left as they are
            // rather than cleared.
            if (configSettings.PowerInEnabled)
            {
                EzairoPowerInReadCommand.PowerInReadSubCommand readChannelNumBinsCommand = ezairoPowerInReadCommand.GetReadChannelNumBinsCommand();
                IEnumerable<long> readChannelNumBinWords = ExecuteReadCommand(eulearActionParams, readChannelNumBinsCommand);
                EzairoPowerInReadCommand.ChannelNumBinSettings channelNumBinSettings = ezairoPowerInReadCommand.DecodeChannelNumBinWords(readChannelNumBinWords);
                SetChannelNumBinSettingsIntoModuleProperties(powerInModule, channelNumBinSettings);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // There are no inputs to this action
            return new PropertyGroup(PropertyItemIds.PowerIn.PowerInReadActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private void SetConfigSettingsIntoModuleProperties(PropertyItem powerInModule, EzairoPowerInReadCommand.ConfigSettings configSettings)
        {
            // The time constant is only overwritten when enabled, so a disabled device keeps
            // whatever value was already held; Enabled is set in both cases.
            if (configSettings.PowerInEnabled)
            {
                powerInModule[PropertyItemIds.PowerIn.PowerInPropertyItemIds.LeakyIntegratorTimeConstant_ms].SetDecimal(configSettings.LeakyIntegratorTimeConstantms);
            }

            powerInModule[PropertyItemIds.PowerIn.PowerInPropertyItemIds.Enabled].SetBool(configSettings.PowerInEnabled);
        }

        private void SetChannelNumBinSettingsIntoModuleProperties(PropertyItem powerInModule, EzairoPowerInReadCommand.ChannelNumBinSettings channelNumBinSettings)
        {
            var channels = powerInModule[PropertyItemIds.PowerIn.PowerInPropertyItemIds.Channels];

            // Channels are looked up by their index as a string ("0", "1", ...), so the group must
            // already hold a child for every start bin or the lookup fails.
            for (int i = 0; i < channelNumBinSettings.StartBins.Length; i++)
            {
                channels[i.ToString()][PropertyItemIds.PowerIn.PowerInPropertyItemIds.StartBin].SetDecimal(channelNumBinSettings.StartBins[i]);
            }
        }

        private IEnumerable<long> ExecuteReadCommand(EulearActionParams eulearActionParams, EzairoPowerInReadCommand.PowerInReadSubCommand readCommand)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;
            var commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];

            // Arguments are the write command id and then the read command id, the same order the
            // write action passes for its commands.
            var ezairoReaderWriter = new EzairoReaderWriter16WordBlocks(18, connectionAgent, commandHistory, readCommand.CorrespondingWriteCommandId, readCommand.CommandId);
            var words = ezairoReaderWriter.Read(0, 1);

            return words;
        }
    }
}
