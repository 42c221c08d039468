/*
 * Reports rounded channel output levels in dBSPL for the selected program from one raw value per
 * active WDRC channel. Per-bin coupler calibration is collapsed to per-channel values through a
 * ChannelStartBinsInterpreter built from NumFftBins and the program's channel start bins. Each
 * level is the scaled raw value plus that channel's calibration, minus the FFT windowing gain,
 * plus EzairoConstants.PlatformSpecificOutputGain.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;


namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    /// <summary>
    /// Gets the current channel outputs.
    /// </summary>
    /// <seealso cref="TorreVik.Eulear.EulearApi.EulearAction" />
    /// <remarks>
    /// Reads from additional parameter 8478898
    /// </remarks>
    internal class EzairoWdrcGetChannelOutputsAction : EulearAction
    {
        #region Constructors 
        public EzairoWdrcGetChannelOutputsAction(int numFftBins, decimal sampleRateHz, int maxNumPrograms)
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
            var eulearActionParamsForProgram = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, WdrcGetChannelOutputsActionIds.ProgramIndexToUse, this.MaxNumPrograms);
            var numChannels = EzairoWdrcLiveDisplayUtilities.GetNumberOfActiveWdrcChannels(eulearActionParamsForProgram.PropertyToActOn);
            var channelStartBins = EzairoWdrcLiveDisplayUtilities.GetChannelStartBins(eulearActionParamsForProgram.PropertyToActOn);
            var rawData = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(eulearActionParamsForProgram.ConnectionAgent, 8478898, numChannels).ToList();
            // Coupler (output) calibration is the only calibration term; no front-input
            // calibration or gain adjust is applied.
            var couplerCals = eulearActionParamsForProgram.Scheme2OutputCal(false).Select(p => p.Y).ToList();
            // Depends only on NumFftBins, so it is the same for every channel.
            var gainForFftWindowing = EzairoCommonMethods.GetFftGainFor(this.NumFftBins);

            var channelStartBinsInterpreter = new ChannelStartBinsInterpreter(this.NumFftBins, channelStartBins);
            // Despite its name, channelInputCalVals holds the per-channel coupler calibration
            // averaged from couplerCals.
            var channelInputCalVals = channelStartBinsInterpreter.BinsToChannelsByAverage(couplerCals).ToList();

            var channelOutputLevels = new List<decimal>();
            // Example: rawData[i] = 1310720 gives 60.2; with a channel coupler cal of 5 and an FFT
            // gain of 3 the sum is 62.2 plus the platform output gain, then rounded with
            // StandardRound(…, 0). channelInputCalVals must have at least numChannels entries.
            for (var i = 0; i < numChannels; i++)
            {
                //( 3.01/65536 ) * rawData + couplerCalVal - FFTGain + 72.24 = Channel Output Level ( dBSPL )
                channelOutputLevels.Add(CommonMath.StandardRound(((decimal)3.01 * (decimal)rawData[i] / (decimal)65536) + channelInputCalVals[i] - gainForFftWindowing + EzairoConstants.PlatformSpecificOutputGain, 0));
            }


            var pi_channelOutputLevels = new NumericCollectionPropertyItem(WdrcGetChannelOutputsActionIds.Out.ChannelOutputLevels_dBSPL);
            pi_channelOutputLevels.Values.AddRange(channelOutputLevels);

            return new PropertyItem[] { pi_channelOutputLevels };

        }

        public override PropertyGroup CreateActionDefinition()
        {
            // ProgramIndexToUse defaults to 0; DoAction reads it back by the same id to pick the
            // program.
            var pi_programToUse = new NumericPropertyItem(WdrcGetChannelOutputsActionIds.ProgramIndexToUse) { Value = 0 };

            return new PropertyGroup(WdrcGetChannelOutputsActionIds.Action, new PropertyItem[] { pi_programToUse });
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
