/*
 * Sends the ENR settings of the program being acted on to the device. CreateCalculator gathers the
 * module's global settings, the values of the active channels, the front-input calibration
 * interpolated onto the FFT bins, and the gain adjusts into an EzairoEnr3Calculator. DoAction
 * validates that calculator and then writes each sub-command it yields in 16-word blocks through
 * the program RAM command history. The action is tagged as a program module submit and is not
 * public.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.ENR
{
    class EzairoEnr3SubmitAction : EulearAction
    {
        /// <summary>
        /// The FFT bin count and sampling rate are fixed for each instance. They define the bin
        /// grid used for calibration interpolation and are also handed to the calculator.
        /// </summary>
        public EzairoEnr3SubmitAction(int numFftBins, decimal samplingRate)
        {
            NumFftBins = numFftBins;
            SamplingRate = samplingRate;
        }

        public int NumFftBins { get; private set; }
        public decimal SamplingRate { get; private set; }
        
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            // The program RAM command history is passed to every writer that the loop creates.
            CommandHistory romCommandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            EzairoEnr3Calculator enrCalculator = CreateCalculator(eulearActionParams);
            // Validation runs before the loop, so it takes place ahead of any data being sent.
            enrCalculator.Validate();

            foreach (EzairoEnr3Calculator.EnrSubmitSubCommand subCommand in enrCalculator.GetSubmitSubCommands())
            {
                // Each sub-command gets its own writer bound to that sub-command's command. Its
                // data is then written with a first argument of 0.
                var writer = new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, romCommandHistory, subCommand.Command);
                writer.Write(0, subCommand.Data);
            }

            // Submitting produces no output properties.
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.ENR.EnrSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            // The single tag marks this as a program module submit action.
            return new[] {StandardTags.ProgramModuleSubmitAction};
        }

        public override bool IsPublic()
        {
            return false;
        }

        EzairoEnr3Calculator CreateCalculator(EulearActionParams eulearActionParams)
        {
            PropertyItem enrModule = eulearActionParams.PropertyToActOn[PropertyItemIds.ENR.EnrPropertyItemIds.EnrModule];
            // The cast throws InvalidCastException if the ENR module is not a PropertyGroup. The
            // interpreter reads the active channel count, the channel list and each channel's
            // start bin from the ids given here.
            var channelsInterpreter = new ChannelsPropertyItemInterpreter((PropertyGroup)enrModule,
                                                                          PropertyItemIds.ENR.EnrPropertyItemIds.NumberOfActiveChannels,
                                                                          PropertyItemIds.ENR.EnrPropertyItemIds.Channels,
                                                                          PropertyItemIds.ENR.EnrPropertyItemIds.StartBin);
            // The active channel count is checked before any per-channel value is read.
            channelsInterpreter.ThrowIfNumberOfActiveChannelsIsInvalid();

            // The calibration is interpolated onto the bin grid built from SamplingRate and
            // NumFftBins. Each value is then cast to int, which drops the fraction toward zero.
            int[] frontInputCalibration = new FftBins(SamplingRate, NumFftBins)
                .InterpolateToBins(eulearActionParams.Scheme2FrontInputCal(false))
                .Select(x => (int)x)
                .ToArray();
            // The gain adjusts are also truncated to int by the cast.
            int[] gainAdjust = eulearActionParams.GetGainAdjusts().Select(x => (int)x).ToArray();
            bool enrEnabled = enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.Enabled].AsBool();
            int noiseFallSmoothingFactor = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseFallingSmoothingFactor].GetDecimal();
            int noiseHoldSmoothingFactor = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseHoldSmoothingFactor].GetDecimal();
            int noiseNormalSmoothingFactor = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.NoiseNormalSmoothingFactor].GetDecimal();

            int nonAdaptiveSmoothingFactor = (int)enrModule[PropertyItemIds.ENR.EnrPropertyItemIds.SpeechNonAdaptiveSmoothingFactor].GetDecimal();
            // Every per-channel array below comes from the same interpreter's active channels, so
            // index i refers to the same channel in each of them.
            int[] channelStartBin = channelsInterpreter.ActiveChannelStartBins.ToArray();
            int[] channelMaxAttenuation = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.MaxAttenuation_dB)
                                                             .Select(x => (int)x)
                                                             .ToArray();
            int[] channelSnrThreshold = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.SnrThreshold_dB)
                                                           .Select(x => (int)x)
                                                           .ToArray();
            int[] channelNoiseThreshold = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseThreshold_dBSPL)
                                                             .Select(x => (int)x)
                                                             .ToArray();
            int[] channelUpperNoiseThreshold = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.UpperNoiseThreshold_dBSPL)
                                                                  .Select(x => (int)x).
                                                                  ToArray();
            // The two ratios stay as decimals, while every other channel field is truncated to
            // int.
            decimal[] channelExpansionTransitionRatio = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.ExpansionTransitionRatio)
                                                                           .ToArray();
            decimal[] channelNoiseReductionRatio = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseReductionRatio_dB_Per_dBSPL)
                                                                      .ToArray();
            int[] channelSpeechAdaptiveSmoothingFactor = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor)
                                                                            .Select(x => (int)x)
                                                                            .ToArray();

            // The arguments are positional, so their order must match the calculator's constructor
            // exactly.
            return new EzairoEnr3Calculator(NumFftBins, 
                                            SamplingRate, 
                                            frontInputCalibration, 
                                            gainAdjust, 
                                            enrEnabled, 
                                            noiseFallSmoothingFactor,
                                            noiseHoldSmoothingFactor,
                                            noiseNormalSmoothingFactor,
                                            nonAdaptiveSmoothingFactor, 
                                            channelStartBin, 
                                            channelMaxAttenuation, 
                                            channelSnrThreshold, 
                                            channelNoiseThreshold, 
                                            channelUpperNoiseThreshold, 
                                            channelExpansionTransitionRatio, 
                                            channelNoiseReductionRatio, 
                                            channelSpeechAdaptiveSmoothingFactor);
        }
    }
}
