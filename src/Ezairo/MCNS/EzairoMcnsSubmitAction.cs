/*
 * Submits a program's MCNS settings to program RAM through the connection agent.
 * GetMcnsSubCommands gathers the module properties, the front-input calibration interpolated onto
 * the FFT bins, and the gain adjusts. It passes them to EzairoMcnsCalculator, calls Validate, then
 * takes the calculator's sub-commands. DoAction writes each sub-command's data starting at offset
 * 0, using a new writer keyed by that sub-command's command id.
 */
using System;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCNS;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCNS
{
    internal class EzairoMcnsSubmitAction : EulearAction
    {
        public EzairoMcnsSubmitAction(int numFftBins, decimal samplingRate)
        {
            NumFftBins = numFftBins;
            SamplingRate = samplingRate;
        }

        public int NumFftBins { get; private set; }
        public decimal SamplingRate { get; private set; }

        /// <summary>
        /// GetMcnsSubCommands is a plain method, not an iterator, so the calculator's Validate call
        /// finishes before the first write.
        /// </summary>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var ramHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];
            var connectionAgent = eulearActionParams.ConnectionAgent;
            foreach (var mcnsSubCommand in GetMcnsSubCommands(eulearActionParams))
            {
                var writer = new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, ramHistory,
                    mcnsSubCommand.CommandId);
                writer.Write(0, mcnsSubCommand.Data);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(McnsSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModuleSubmitAction};
        }

        public override bool IsPublic()
        {
            return false;
        }

        private IEnumerable<EzairoMcnsCalculator.McnsSubCommand> GetMcnsSubCommands(EulearActionParams eulearActionParams)
        {
            var mcnsProperties = (PropertyGroup) eulearActionParams.PropertyToActOn[McnsPropertyItemIds.McnsModule];

            // The calibration is interpolated to one value per FFT bin at SamplingRate. It is then
            // truncated to int, and so are the gain adjusts.
            var channelCal =
                new FftBins(SamplingRate, NumFftBins).InterpolateToBins(
                    eulearActionParams.Scheme2FrontInputCal(false));
            var adjusts = eulearActionParams.GetGainAdjusts();
            int[] cal = channelCal.Select(x => (int) x).ToArray();
            int[] adjusts1 = adjusts.Select(x => (int) x).ToArray();
            var enabled = mcnsProperties[McnsPropertyItemIds.Enabled].AsBool();

            // The interpreter reads only the active channels: NumberOfActiveChannels gives how
            // many, and StartBin gives each channel's start bin.
            var channels = new ChannelsPropertyItemInterpreter(mcnsProperties,
                                McnsPropertyItemIds.NumberOfActiveChannels,
                                    McnsPropertyItemIds.Channels,
                                        McnsPropertyItemIds.StartBin);

            var activeChannelStartBins = channels.ActiveChannelStartBins.ToArray();
            var expansionThresholds = channels.GetActiveChannelDecimalsFor(McnsPropertyItemIds.ExpansionThreshold_dBSPL).Select(x => (int)x).ToArray();
            // Expansion ratios stay decimal, while thresholds and time constants are truncated to
            // int. For example, 0.7 passes as 0.7, but 20.9 ms would pass as 20.
            var expansionRatios = channels.GetActiveChannelDecimalsFor(McnsPropertyItemIds.ExpansionRatio).ToArray();
            var offsetTimeConstants = channels.GetActiveChannelDecimalsFor(McnsPropertyItemIds.OffsetTimeConstant_ms).Select(x => (int)x).ToArray();
            var onsetTimeConstants = channels.GetActiveChannelDecimalsFor(McnsPropertyItemIds.OnsetTimeConstant_ms).Select(x => (int)x).ToArray();

            var calculator = new EzairoMcnsCalculator(
                NumFftBins, SamplingRate, cal, adjusts1, enabled, activeChannelStartBins,
                expansionThresholds, expansionRatios, offsetTimeConstants, onsetTimeConstants);
            calculator.Validate();
            var subCommands = calculator.GetCommandData();

            return subCommands;
        }
    }
}
