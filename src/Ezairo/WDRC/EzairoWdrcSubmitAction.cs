/*
 * Builds the WDRC module's submit commands and writes them to the device. DoAction calls
 * CreateSumbitSubCommands, which has CreateCalculator gather inputs from the WdrcModule property
 * group, the calibration schemes and the gain adjusts into an EzairoWdrcCalculator. Each
 * sub-command the calculator returns gets its own writer over the shared connection agent and the
 * ProgramRAM command history. Per-channel values are read through a
 * ChannelsPropertyItemInterpreter so that only active channels contribute, and each channel's knee
 * points are cut to the active count.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    using TorreVik.Eulear.EulearApi.History;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
    using TorreVik.Eulear.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// <see cref="EulearAction"/> which contains functionality for calculating and sending commands for the
    /// Sylelio WDRC Module
    /// </summary>
    internal class EzairoWdrcSubmitAction : EulearAction
    {
        /// <summary>Instantiates a new instance of the <see cref="EzairoWdrcSubmitAction"/> class.</summary>
        /// <param name="fftBins">FFT bin information</param>
        public EzairoWdrcSubmitAction(FftBins fftBins)
        {
            // The same FftBins instance is used both to resample the calibration curves and inside
            // the calculator, so both work from one bin layout.
            this.FftBins = fftBins;
        }

        /// <summary>
        /// Architecture FFT information
        /// </summary>
        public FftBins FftBins { get; private set; }

        /// <inheritdoc/>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {            
            var programConnectionAgent = eulearActionParams.ConnectionAgent;
            // Every sub-command is recorded in this one ProgramRAM history, fetched once before
            // the loop.
            var commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            var submitCommands = CreateSumbitSubCommands(eulearActionParams);
            foreach (var submitCommand in submitCommands)
            {
                // A fresh writer is created for each sub-command because each one takes its
                // command in the constructor; Write is then given 0 and that sub-command's words.
                var writer = new EzairoWriter16WordBlocksBlockIdStartBit18(
                    programConnectionAgent, commandHistory, submitCommand.Command);
                writer.Write(0, submitCommand.SubmitWords);
            }

            // The action's effect is the writes made above; no property items are handed back to
            // the caller.
            return EmptyActionResult;
        }

        /// <inheritdoc/>
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.WDRC.WdrcSubmitActionIds.Action);
        }

        /// <inheritdoc/>
        public override IEnumerable<string> GetTags()
        {
            return new[]
            {
                StandardTags.ProgramModuleSubmitAction
            };
        }

        /// <inheritdoc/>
        public override bool IsPublic()
        {
            return false;
        }

        /// <summary>
        /// Converts the inputs to the types EzairoWdrcCalculator takes. Levels, times and gains are
        /// truncated toward zero by the int casts, so 12.9 becomes 12 and -3.7 becomes -3, while
        /// compression ratios keep their decimal fractions.
        /// </summary>
        private EzairoWdrcCalculator CreateCalculator(EulearActionParams eulearActionParams)
        {
            var wdrcPropertyItem = (PropertyGroup)eulearActionParams.PropertyToActOn[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule];

            var channelsInterpreter = new ChannelsPropertyItemInterpreter(
                wdrcPropertyItem,
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels,
                PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels,
                PropertyItemIds.WDRC.WdrcPropertyItemIds.StartBin);
            // This is read before the range check, and the cast truncates, so a stored 2.6 is
            // checked and used as 2.
            var numActiveKneePoints = (int)wdrcPropertyItem[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel].GetDecimal();
            
            // Channel validation runs before any channel data is read below.
            channelsInterpreter.ThrowIfNumberOfActiveChannelsIsInvalid();

            // Only channel "0" sets the upper bound for the active knee-point count. If that
            // channel has 4 knee points, an active count of 1 to 4 passes.
            var maxNumKneePoints = ((PropertyGroup)wdrcPropertyItem[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels]["0"][PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints]).Count();

            // Checks the active knee-point count against the range 1 to maxNumKneePoints before it
            // is used to cut each channel's knee points in the loop below.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel,
                string.Empty,
                numActiveKneePoints,
                1m,
                maxNumKneePoints);

            // Calibration curves are resampled onto the FFT bins through InterpolateToBins and
            // then truncated to whole numbers before they reach the calculator.
            var frontInputCalibration = FftBins.InterpolateToBins(
                eulearActionParams.Scheme2FrontInputCal(false)).Select(x => (int)x).ToArray();

            var outputCalibration = FftBins.InterpolateToBins(
                eulearActionParams.Scheme2OutputCal(false)).Select(x => (int)x).ToArray();

            var gainAdjust = EulearActionParamsExtensions.GetGainAdjusts(eulearActionParams)
                .Select(x => (int)x).ToArray();

            var outputLimitingEnabled = wdrcPropertyItem[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingEnabled].AsBool();

            // Bin gains follow the group's enumeration order, so array index i is the i-th child
            // item; they are not looked up by name.
            var binGains = ((PropertyGroup)wdrcPropertyItem[
                PropertyItemIds.WDRC.WdrcPropertyItemIds.BinGains]).Select(p => (int)p.GetDecimal()).ToArray();

            // Start bins and each GetActiveChannelDecimalsFor result below come from the same
            // interpreter whose ActiveChannels the loop iterates, so the per-channel arrays cover
            // the same active channels.
            var startBins = channelsInterpreter.ActiveChannelStartBins.ToArray();

            var expanderAttacks = channelsInterpreter.GetActiveChannelDecimalsFor(
                PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderAttack_ms).Select(x => (int)x).ToArray();

            var expanderReleases = channelsInterpreter.GetActiveChannelDecimalsFor(
                PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderRelease_ms).Select(x => (int)x).ToArray();

            var expanderCompressionRatios = channelsInterpreter.GetActiveChannelDecimalsFor(
                PropertyItemIds.WDRC.WdrcPropertyItemIds.ExpanderCompressionRatio).ToArray();

            // Builds a nested identifier prefix, so each output-limiting field is read as
            // OutputLimitingKneePoint, delimiter, field name inside each active channel.
            var olKp = PropertyItemIds.WDRC.WdrcPropertyItemIds.OutputLimitingKneePoint + PropertyItem.IdentifierDelimeter;
            var outputLimitingKneePointThresholds = channelsInterpreter.GetActiveChannelDecimalsFor(
                olKp + PropertyItemIds.WDRC.WdrcPropertyItemIds.Threshold_dBSPL).Select(x => (int)x).ToArray();

            var outputLimitingKneePointAttacks = channelsInterpreter.GetActiveChannelDecimalsFor(
                olKp + PropertyItemIds.WDRC.WdrcPropertyItemIds.Attack_ms).Select(x => (int)x).ToArray();

            var outputLimitingKneePointReleases = channelsInterpreter.GetActiveChannelDecimalsFor(
                olKp + PropertyItemIds.WDRC.WdrcPropertyItemIds.Release_ms).Select(x => (int)x).ToArray();

            var outputLimitingKneePointCompressionRatios = channelsInterpreter.GetActiveChannelDecimalsFor(
                olKp + PropertyItemIds.WDRC.WdrcPropertyItemIds.CompressionRatio).ToArray();

            // These are jagged results: one inner array per active channel. Each inner array has
            // length numActiveKneePoints, unless a channel holds fewer knee points, in which case
            // Take returns only what exists.
            var inputKneePointThresholds = new List<int[]>();
            var inputKneePointAttacks = new List<int[]>();
            var inputKneePointReleases = new List<int[]>();
            var inputKneePointCompressionRatios = new List<decimal[]>();

            foreach (PropertyGroup activeChannel in channelsInterpreter.ActiveChannels)
            {
                // Take keeps the first numActiveKneePoints children in group order. With 2 active
                // knee points out of 4, the third and fourth are left out of the calculation.
                var kneePoints = ((PropertyGroup)activeChannel[PropertyItemIds.WDRC.WdrcPropertyItemIds.KneePoints])
                    .Take(numActiveKneePoints).Cast<PropertyGroup>();

                var thresholds = new List<int>();
                var attacks = new List<int>();
                var releases = new List<int>();
                var compressionRatios = new List<decimal>();

                foreach (var kneePointItem in kneePoints)
                {
                    thresholds.Add(
                        (int)kneePointItem[PropertyItemIds.WDRC.WdrcPropertyItemIds.Threshold_dBSPL]
                        .GetDecimal());

                    attacks.Add(
                        (int)kneePointItem[PropertyItemIds.WDRC.WdrcPropertyItemIds.Attack_ms]
                        .GetDecimal());

                    releases.Add(
                        (int)kneePointItem[PropertyItemIds.WDRC.WdrcPropertyItemIds.Release_ms]
                        .GetDecimal());

                    // Compression ratios keep fractions such as 1.5, whereas the threshold, attack
                    // and release above lose theirs.
                    compressionRatios.Add(
                        kneePointItem[PropertyItemIds.WDRC.WdrcPropertyItemIds.CompressionRatio]
                        .GetDecimal());
                }

                inputKneePointThresholds.Add(thresholds.ToArray());
                inputKneePointAttacks.Add(attacks.ToArray());
                inputKneePointReleases.Add(releases.ToArray());
                inputKneePointCompressionRatios.Add(compressionRatios.ToArray());
            }

            // The argument order must match the calculator constructor, with the three per-bin
            // arrays (front input calibration, output calibration, gain adjust) placed before the
            // channel data.
            return new EzairoWdrcCalculator(
                this.FftBins,
                frontInputCalibration,
                outputCalibration,
                gainAdjust,
                outputLimitingEnabled,
                binGains,
                startBins, 
                expanderAttacks,
                expanderReleases,
                expanderCompressionRatios,
                inputKneePointThresholds.ToArray(),
                inputKneePointAttacks.ToArray(),
                inputKneePointReleases.ToArray(),
                inputKneePointCompressionRatios.ToArray(),
                outputLimitingKneePointThresholds,
                outputLimitingKneePointAttacks,                
                outputLimitingKneePointReleases,
                outputLimitingKneePointCompressionRatios);
        }

        /// <summary>
        /// Builds a new calculator on each call, so the sub-commands reflect the property values as
        /// they stand when DoAction runs.
        /// </summary>
        private IEnumerable<EzairoWdrcCalculator.WdrcSubmitSubCommand> CreateSumbitSubCommands(
            EulearActionParams eulearActionParams)
        {
            var calculator = this.CreateCalculator(eulearActionParams);
            var subCommands = calculator.GetSubmitSubCommands();
            return subCommands;
        }
    }
}
