/*
 * Builds and writes the two register sets for a WDRC submit that includes calibration. It first
 * derives three lists of 24-bit words from the device's calibration curves and gain adjustments,
 * and writes them. It then builds a WDRC calculator from the module's channel, knee point,
 * expander and output-limiting properties, and writes each of its sub-commands. Both stages read
 * the same WDRC module group out of PropertyToActOn. Both write through one ProgramRAM command
 * history, one block writer per command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    internal class EzairoWdrcWithCalibrationSubmitAction : EulearAction
    {
        public EzairoWdrcWithCalibrationSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        /// <summary>
        /// Supplies the FFT bin count used to size the per-bin calibration loop and the channel
        /// averaging, and is passed unchanged to the calculator.
        /// </summary>
        public FftBins FftBins { get; private set; }

        /// <summary>
        /// Calibration words are written before the WDRC sub-commands. The calculator is built only
        /// when the second loop starts, so a validation exception from CreateCalculator is raised
        /// after the calibration blocks have already been written.
        /// </summary>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams gardetorActionParams)
        {
            ConnectionAgent connectionAgent = gardetorActionParams.ConnectionAgent;
            CommandHistory commandHistory =
                gardetorActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];
            
            foreach (CommandData commandData in this.CreateWdrcCalibrationSubmitCommands(gardetorActionParams))
            {
                // A fresh writer is created for each command id, and the whole word list is
                // written starting at offset 0 of that command's block.
                var checkedSumWriter = new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, commandHistory, commandData.CommandId);
                checkedSumWriter.Write(0, commandData.Data);
            }

            foreach (EzairoWdrcCalculator.WdrcSubmitSubCommand wdrcSubmitSubCommand in CreateSumbitCommands(gardetorActionParams))
            {
                var checkedSumWriter = new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, commandHistory, wdrcSubmitSubCommand.Command);
                checkedSumWriter.Write(0, wdrcSubmitSubCommand.SubmitWords);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {   
            return new PropertyGroup(PropertyItemIds.WDRC.WdrcSubmitActionIds.Action);
        }

        public override IEnumerable<String> GetTags()
        {
            return new[]{ StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        /// <summary>
        /// Flattens the WDRC property tree into the parallel arrays the calculator constructor
        /// takes. Per-channel values cover only the active channels. Knee point arrays are jagged,
        /// one inner array per active channel, each holding the first
        /// numberOfActiveKneePointsPerChannel knee points.
        /// </summary>
        private EzairoWdrcCalculator CreateCalculator(EulearActionParams gardetorActionParams)
        {
            PropertyGroup rawChannelGroup =
                (PropertyGroup)(gardetorActionParams.PropertyToActOn[PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule]);

            var channelsInterpreter = new ChannelsPropertyItemInterpreter(rawChannelGroup, PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels, PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels, PropertyItemIds.WDRC.WdrcPropertyItemIds.StartBin);
            // The knee point count is read here but only checked two lines below, after the
            // channel count has been validated.
            int numberOfActiveKneePointsPerChannel = (int)rawChannelGroup[PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel].GetDecimal();
            channelsInterpreter.ThrowIfNumberOfActiveChannelsIsInvalid();
            // The upper bound for the knee point count comes from channel "0" alone, so every
            // channel is assumed to hold at least that many knee points.
            int numberOfKneePointsPerChannel = ((PropertyGroup)rawChannelGroup[PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels]["0"][PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints]).Count();
            // Accepts counts from 1 up to the number of knee points in channel "0"; for example,
            // with 4 defined knee points, a value of 5 or 0 throws InvalidOperationException.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel, string.Empty, numberOfActiveKneePointsPerChannel, 1, numberOfKneePointsPerChannel);
            bool outputLimitingEnabledBool = rawChannelGroup[PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingEnabled].AsBool();
            // Bin gains cover every bin, not only active channels. The int cast truncates toward
            // zero, so -2.7 becomes -2.
            int[] binGainsDbFs = ((PropertyGroup)rawChannelGroup[PropertyItemIds.WDRC.WdrcPropertyItemIds.BinGains]).Select(p => (int)(p.GetDecimal())).ToArray();
            int[] activeStartBins = channelsInterpreter.ActiveChannelStartBins.ToArray();
            var activeChannelExpanderAttack_ms = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderAttack_ms).Select(x => (int)x).ToArray();
            var activeChannelExpanderRelease_ms = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderRelease_ms).Select(x => (int) x).ToArray();
            var activeChannelExpanderCompressionRatio = channelsInterpreter.GetActiveChannelDecimalsFor(PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderCompressionRatio).ToArray();
            // Output limiting values sit in a nested knee point group, so their ids are built as
            // that group's id, the delimiter, then the leaf id.
            String outputLimitingKneePointsId = PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingKneePoint + PropertyItem.IdentifierDelimeter;
            var activeChannelOutputLimitingThreshold_dBSPL = channelsInterpreter.GetActiveChannelDecimalsFor(outputLimitingKneePointsId + PropertyItemIds.WDRC.WdrcPropertyItemIds.Threshold_dBSPL).Select(x => (int)x).ToArray();
            var activeChannelOutputLimitingAttack_ms = channelsInterpreter.GetActiveChannelDecimalsFor(outputLimitingKneePointsId + PropertyItemIds.WDRC.WdrcPropertyItemIds.Attack_ms).Select(x => (int)x).ToArray();
            var activeChannelOutputLimitingRelease_ms = channelsInterpreter.GetActiveChannelDecimalsFor(outputLimitingKneePointsId + PropertyItemIds.WDRC.WdrcPropertyItemIds.Release_ms).Select(x => (int)x).ToArray();
            var activeChannelOutputLimitingCompressionRatio = channelsInterpreter.GetActiveChannelDecimalsFor(outputLimitingKneePointsId + PropertyItemIds.WDRC.WdrcPropertyItemIds.CompressionRatio).ToArray();
            var channel_ThresholdKneePoints_dBSPL = new List<int[]>();
            var channel_AttackTimeKneePoints_Ms = new List<int[]>();
            var channel_ReleaseTimeKneePoints_Ms = new List<int[]>();
            var channel_SlopeNums = new List<decimal[]>();
            foreach(PropertyGroup channel in channelsInterpreter.ActiveChannels)
            {
                // Take keeps knee points in stored order. Compression ratios stay decimal, while
                // thresholds and times are truncated to int.
                IEnumerable<PropertyGroup> kneePoints = ((PropertyGroup)channel[PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints]).Take(numberOfActiveKneePointsPerChannel).Cast<PropertyGroup>();
                var thresholds = new List<int>();
                var attackTimes = new List<int>();
                var releaseTimes = new List<int>();
                var slopeNums = new List<decimal>();
                foreach (PropertyGroup kneePoint in kneePoints)
                {
                    thresholds.Add((int)kneePoint[PropertyItemIds.WDRC.WdrcPropertyItemIds.Threshold_dBSPL].GetDecimal());
                    attackTimes.Add((int)kneePoint[PropertyItemIds.WDRC.WdrcPropertyItemIds.Attack_ms].GetDecimal());
                    releaseTimes.Add((int)kneePoint[PropertyItemIds.WDRC.WdrcPropertyItemIds.Release_ms].GetDecimal());
                    slopeNums.Add(kneePoint[PropertyItemIds.WDRC.WdrcPropertyItemIds.CompressionRatio].GetDecimal());
                }
                channel_ThresholdKneePoints_dBSPL.Add(thresholds.ToArray());
                channel_AttackTimeKneePoints_Ms.Add(attackTimes.ToArray());
                channel_ReleaseTimeKneePoints_Ms.Add(releaseTimes.ToArray());
                channel_SlopeNums.Add(slopeNums.ToArray());
            }
            return new EzairoWdrcWithCalibrationCalculator(
                FftBins,
                outputLimitingEnabledBool, 
                binGainsDbFs, 
                activeStartBins, 
                activeChannelExpanderAttack_ms, 
                activeChannelExpanderRelease_ms, 
                activeChannelExpanderCompressionRatio, 
                channel_ThresholdKneePoints_dBSPL.ToArray(), 
                channel_AttackTimeKneePoints_Ms.ToArray(), 
                channel_ReleaseTimeKneePoints_Ms.ToArray(),
                channel_SlopeNums.ToArray(), 
                activeChannelOutputLimitingThreshold_dBSPL, 
                activeChannelOutputLimitingAttack_ms, 
                activeChannelOutputLimitingRelease_ms, 
                activeChannelOutputLimitingCompressionRatio
            );
        }

        /// <summary>
        /// Create the WDRC submit commands from the calculator
        /// </summary>
        private IEnumerable<EzairoWdrcCalculator.WdrcSubmitSubCommand> CreateSumbitCommands(
            EulearActionParams gardetorActionParams)
        {   
            return CreateCalculator(gardetorActionParams).GetSubmitSubCommands();
        }

        /// <summary>
        /// Create the WDRC calibration submit commands for the active channels and bins
        /// </summary>
        private IEnumerable<CommandData> CreateWdrcCalibrationSubmitCommands(
            EulearActionParams gardetorActionParams)
        {
            // Looks up the module and interpreter independently of CreateCalculator, so both
            // stages read the same property values.
            PropertyGroup rawChannelGroup =
                (PropertyGroup)(gardetorActionParams.PropertyToActOn[PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule]);

            var channelsInterpreter = new ChannelsPropertyItemInterpreter(rawChannelGroup, PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels, PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels, PropertyItemIds.WDRC.WdrcPropertyItemIds.StartBin);
            IEnumerable<int> activeStartBins = channelsInterpreter.ActiveChannelStartBins;
            // Maps the per-bin lists onto active channels using each active channel's start bin,
            // by averaging the bins each channel covers.
            var channelStartBinsInterpreter = new ChannelStartBinsInterpreter(FftBins.NumberOfBins,activeStartBins);
            decimal fftGainOffset_dB = EzairoCommonMethods.GetFftGainFor(FftBins.NumberOfBins);
            // Only the Y values of the front input and output calibration curves are kept. They
            // are indexed per bin below, so each list must hold at least NumberOfBins entries, as
            // must gainAdjusts.
            List<decimal> frontInput = CalibrationScheme2Extensions.Scheme2FrontInputCal(gardetorActionParams, false).Select(p => p.Y).ToList();
            List<decimal> output = CalibrationScheme2Extensions.Scheme2OutputCal(gardetorActionParams, false).Select(p => p.Y).ToList();
            List<decimal> gainAdjusts = EulearActionParamsExtensions.GetGainAdjusts(gardetorActionParams).ToList();
            List<decimal> frontInputChannelConverted = channelStartBinsInterpreter.BinsToChannelsByAverage(frontInput).ToList();
            List<decimal> outputChannelConverted = channelStartBinsInterpreter.BinsToChannelsByAverage(output).ToList();
            List<decimal> gainAdjustsChannelConverted = channelStartBinsInterpreter.BinsToChannelsByAverage(gainAdjusts).ToList();
            int NumberOfActiveChannels = channelsInterpreter.NumberOfActiveChannels;
 
            var log2InputUnmuteAdjust = new List<long>();
            var log2OutputMuteAdjust = new List<long>();
            // One input and one output word per active channel. The same FFT gain offset is added
            // to both numerators before dividing by 3.01.
            for (int i = 0; i < NumberOfActiveChannels; i++)
            {
                decimal inputMuteAdjust = (frontInputChannelConverted[i] - gainAdjustsChannelConverted[i] + fftGainOffset_dB) / (decimal)3.01;
                // The output adjustment measures each channel's averaged output calibration
                // against a fixed 30.0; for example, output 24.0 with a zero FFT offset gives 6.0
                // / 3.01 ≈ 1.993.
                decimal outputMuteAdjust = ((decimal)30.0 - outputChannelConverted[i] + fftGainOffset_dB) / (decimal)3.01;
                // Scaling by 65536 gives 16 fractional bits, and the mask keeps the low 24 bits as
                // two's complement. If the numerator is 6.02, the quotient is 2 and the word is
                // 131072. A quotient of -0.5 gives -32768, which masks to 16744448 (0xFF8000).
                log2InputUnmuteAdjust.Add(((long)CommonMath.StandardRound(65536m * inputMuteAdjust, 0) & 0xFFFFFF));
                log2OutputMuteAdjust.Add(((long)CommonMath.StandardRound(65536m * outputMuteAdjust, 0) & 0xFFFFFF));
            }
            
            var log2MuteAdjust = new List<long>();
            // Unlike the channel loops, this one runs over every FFT bin using the unaveraged
            // lists, and divides by 6.02 instead of 3.01.
            for (int i = 0; i < FftBins.NumberOfBins; i++)
            {
                decimal muteAdjust = (gainAdjusts[i] - output[i] - frontInput[i]) / (decimal)6.02;
                log2MuteAdjust.Add(((long)CommonMath.StandardRound(65536m * muteAdjust, 0) & 0xFFFFFF));
            }

            // The three blocks are returned in a fixed order: input unmute, output mute, then
            // per-bin mute. DoAction writes them in that order.
            return new[]
            {
                new CommandData(
                    8409970,
                    log2InputUnmuteAdjust),
                new CommandData(
                    8414066,
                    log2OutputMuteAdjust),
                new CommandData(
                    8418162,
                    log2MuteAdjust)
            };
        }
    }
}
