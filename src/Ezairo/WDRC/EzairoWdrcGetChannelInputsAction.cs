/*
 * Turns one raw reading per active WDRC channel into a rounded channel input level in dBSPL for
 * the selected program. Per-bin front-input calibration and gain adjusts are collapsed to
 * per-channel values with BinsToChannelsByAverage. This uses a ChannelStartBinsInterpreter built
 * from NumFftBins and the program's channel start bins, so the calibration terms follow the
 * channel boundaries set in the program. The FFT windowing gain depends only on NumFftBins.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    /// <summary>
    /// Gets the channel inputs.
    /// </summary>
    /// <seealso cref="TorreVik.Eulear.EulearApi.EulearAction" />
    /// <remarks>
    /// Reads from additional parameter 8466610
    /// </remarks>
    internal class EzairoWdrcGetChannelInputsAction : EulearAction
    {
        #region Constructors 
        public EzairoWdrcGetChannelInputsAction(int numFftBins, decimal sampleRateHz, int maxNumPrograms)
        {
            this.NumFftBins = numFftBins;
            this.SampleRateHz = sampleRateHz;
            this.MaxNumPrograms = maxNumPrograms;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the number FFT bins.
        /// </summary>
        public int NumFftBins { get; private set; }

        public decimal SampleRateHz { get; private set; }

        public int MaxNumPrograms { get; private set; }
        #endregion

        #region Public Methods
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var eulearActionParamsForProgram = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, WdrcGetChannelInputsActionIds.ProgramIndexToUse, this.MaxNumPrograms);
            var numChannels = EzairoWdrcLiveDisplayUtilities.GetNumberOfActiveWdrcChannels(eulearActionParamsForProgram.PropertyToActOn);
            var channelStartBins = EzairoWdrcLiveDisplayUtilities.GetChannelStartBins(eulearActionParamsForProgram.PropertyToActOn);
            // Reads numChannels values; they are matched to channels by position.
            var rawData = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(eulearActionParamsForProgram.ConnectionAgent, 8466610, numChannels).ToList();
            // These are bin-level values; they become channel-level only after the interpreter
            // step below.
            var binInputCals = eulearActionParamsForProgram.Scheme2FrontInputCal(false).Select(p => p.Y).ToList();
            var gainAdjusts = eulearActionParamsForProgram.GetGainAdjusts().ToList();
            var gainForFftWindowing = EzairoCommonMethods.GetFftGainFor(this.NumFftBins);

            // The same interpreter is used for both conversions, so calibration and gain adjusts
            // are split at identical channel boundaries.
            var channelStartBinsInterpreter = new ChannelStartBinsInterpreter(this.NumFftBins, channelStartBins);
            var channelInputCalVals = channelStartBinsInterpreter.BinsToChannelsByAverage(binInputCals).ToList();
            var channelGainAdjusts = channelStartBinsInterpreter.BinsToChannelsByAverage(gainAdjusts).ToList();

            var channelInputLevels = new List<decimal>();
            // Example: rawData[i] = 1310720 gives 3.01 × 20 = 60.2; with a channel cal of 10, a
            // channel gain adjust of 2 and an FFT gain of 3 this is 60.2 − 8 − 3 = 49.2, rounded
            // to 49. Both averaged lists must have at least numChannels entries.
            for (var i = 0; i < numChannels; i++)
            {
                //(3.01 / 65536) * rawData - (binCalVal - gainAdjust) - FFTGain  = Channel Input Level (dBSPL)
                channelInputLevels.Add(CommonMath.StandardRound(((decimal)3.01 * (decimal)rawData[i] / (decimal)65536) - (channelInputCalVals[i] - channelGainAdjusts[i]) - gainForFftWindowing, 0));
            }

            var pi_channelInputLevels = new NumericCollectionPropertyItem(WdrcGetChannelInputsActionIds.Out.ChannelInputLevels_dBSPL);
            pi_channelInputLevels.Values.AddRange(channelInputLevels);

            return new PropertyItem[] { pi_channelInputLevels };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // Declares the ProgramIndexToUse input, default 0, that DoAction passes to the clone
            // helper.
            var pi_programToUse = new NumericPropertyItem(WdrcGetChannelInputsActionIds.ProgramIndexToUse) { Value = 0 };

            return new PropertyGroup(WdrcGetChannelInputsActionIds.Action, new PropertyItem[] { pi_programToUse });
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
        #endregion
    }
}
