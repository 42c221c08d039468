/*
 * Reads live per-channel output levels and gains for one program from the connected device and
 * returns them as two numeric collections of whole numbers. DoAction first retargets the action
 * parameters to the selected program group, then takes that program's active channel count and
 * channel start bins. It reads one packed block holding output values followed by gain values.
 * Output levels are corrected with bin output calibrations averaged into channels, the FFT gain
 * for the bin count and a platform gain, while gains are only scaled.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
    using TorreVik.Eulear.Utilities;

    internal class EzairoWdrcGetChannelOutputsAndGainsAction : EulearAction
    {
        public EzairoWdrcGetChannelOutputsAndGainsAction(int numFftBins, decimal sampleRateHz, int maxNumPrograms)
        {
            NumFftBins = numFftBins;
            SampleRateHz = sampleRateHz;
            MaxNumPrograms = maxNumPrograms;
        }

        public int NumFftBins { get; private set; }

        public decimal SampleRateHz { get; private set; }

        public int MaxNumPrograms { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The channel count, start bins and calibrations below all use this copy, so they
            // describe the program chosen by the ProgramIndexToUse argument.
            var eulearActionParamsToUse = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, PropertyItemIds.WDRC.WdrcGetChannelOutputsAndGainsActionIds.ProgramIndexToUse, MaxNumPrograms);
            int channelCount = EzairoWdrcLiveDisplayUtilities.GetNumberOfActiveWdrcChannels(eulearActionParamsToUse.PropertyToActOn);
            var channelStartBins = EzairoWdrcLiveDisplayUtilities.GetChannelStartBins(eulearActionParamsToUse.PropertyToActOn);
            // Each half of the block is padded to an even count: 5 channels are read as 6 outputs
            // plus 6 gains, 12 values in all.
            int readChannelCount = EzairoWdrcLiveDisplayUtilities.IsOddNumber(channelCount) ? channelCount + 1 : channelCount;
            var combinedData = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(
                eulearActionParamsToUse.ConnectionAgent,
                8487090,
                readChannelCount * 2).ToList();
            var binOutputCals = CalibrationScheme2Extensions.Scheme2OutputCal(eulearActionParamsToUse, false)
                .Select(p => p.Y)
                .ToList();
            decimal binGain = EzairoCommonMethods.GetFftGainFor(NumFftBins);
            var channelBinsInterpreter = new ChannelStartBinsInterpreter(NumFftBins, channelStartBins);
            // Yields one averaged calibration per channel, indexed like the output half of
            // combinedData.
            var channelOutputCals = channelBinsInterpreter.BinsToChannelsByAverage(binOutputCals).ToList();
            var outputNumerators = new List<decimal>();
            for (int i = 0; i < channelCount; i++)
            {
                // Each 65536 raw counts add 3.01, so a raw value of 131072 gives 6.02 before
                // calibration, FFT gain and platform gain are applied; the sum is then rounded to
                // a whole number.
                decimal channelLevel =
                    3.01m * combinedData[i] / 65536m + channelOutputCals[i] - binGain + EzairoConstants.PlatformSpecificOutputGain;
                outputNumerators.Add(CommonMath.StandardRound(channelLevel, 0));
            }

            // Gains begin after the padded output half, so for an odd channel count the padding
            // slot is skipped rather than read as a gain.
            int start = readChannelCount;
            var gainNumerators = new List<decimal>();
            for (int i = 0; i < channelCount; i++)
            {
                // Gains use 6.02 per 65536 counts and get no calibration.
                decimal channelGain = 6.02m * combinedData[start + i] / 65536m;
                gainNumerators.Add(CommonMath.StandardRound(channelGain, 0));
            }

            var normalOutput = new NumericCollectionPropertyItem(PropertyItemIds.WDRC.WdrcGetChannelOutputsAndGainsActionIds.Out.ChannelOutputLevels_dBSPL);
            normalOutput.Values.AddRange(outputNumerators);

            var normalGain = new NumericCollectionPropertyItem(PropertyItemIds.WDRC.WdrcGetChannelOutputsAndGainsActionIds.Out.ChannelGains_dB);
            normalGain.Values.AddRange(gainNumerators);

            return new PropertyItem[] { normalOutput, normalGain };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // The only argument is the program index, which defaults to program 0.
            PropertyItem[] argumentPropertyItems =
                {
                    new NumericPropertyItem(PropertyItemIds.WDRC.WdrcGetChannelOutputsAndGainsActionIds.ProgramIndexToUse) { Value = 0 }
                };
            return new PropertyGroup(PropertyItemIds.WDRC.WdrcGetChannelOutputsAndGainsActionIds.Action, argumentPropertyItems);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
