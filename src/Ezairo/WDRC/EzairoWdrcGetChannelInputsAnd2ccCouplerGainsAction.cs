/*
 * Reads channel input levels and channel 2cc coupler gains for the selected program in one device
 * read, then converts both to rounded values. The read holds two blocks of equal length. When the
 * active channel count is odd, each block is one entry longer than the channel count, so the gain
 * block starts at numChannelsToReadInList rather than numChannels. Input levels use averaged
 * front-input calibration, gain adjusts and the FFT windowing gain. Coupler gains add the scaled
 * raw value to the program's stored bin gains averaged per channel.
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
    /// Gets the current channel inputs.
    /// </summary>
    /// <seealso cref="TorreVik.Eulear.EulearApi.EulearAction" />
    /// <remarks>
    /// Reads from additional parameter 8474802
    /// </remarks>
    internal class EzairoWdrcGetChannelInputsAnd2ccCouplerGainsAction : EulearAction
    {
        #region Constructors 
        public EzairoWdrcGetChannelInputsAnd2ccCouplerGainsAction(int numFftBins, decimal sampleRateHz, int maxNumPrograms)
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
            var eulearActionParamsForProgram = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, WdrcGetChannelInputsAnd2ccCouplerGainsActionIds.ProgramIndexToUse, this.MaxNumPrograms);
            var numChannels = EzairoWdrcLiveDisplayUtilities.GetNumberOfActiveWdrcChannels(eulearActionParamsForProgram.PropertyToActOn);
            var channelStartBins = EzairoWdrcLiveDisplayUtilities.GetChannelStartBins(eulearActionParamsForProgram.PropertyToActOn);
            // Worked case: 5 active channels become 6 here, the read asks for 12 values, inputs
            // use indices 0–4, gains use 6–10, and indices 5 and 11 are not read by the loops.
            // With 4 channels nothing changes: 8 values, inputs 0–3, gains 4–7.
            var numChannelsToReadInList = numChannels;
            if (EzairoWdrcLiveDisplayUtilities.IsOddNumber(numChannels))
            {
                numChannelsToReadInList += 1;
            }

            // Both blocks come from this single call, so inputs and gains share one read.
            var rawData = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(eulearActionParamsForProgram.ConnectionAgent, 8474802, 2 * numChannelsToReadInList).ToList();
            var binInputCals = eulearActionParamsForProgram.Scheme2FrontInputCal(false).Select(p => p.Y).ToList();
            var gainAdjusts = eulearActionParamsForProgram.GetGainAdjusts().ToList();
            var gainForFftWindowing = EzairoCommonMethods.GetFftGainFor(this.NumFftBins);

            // One interpreter serves all three bin-to-channel conversions, so cal values, gain
            // adjusts and bin gains share channel boundaries.
            var channelStartBinsInterpreter = new ChannelStartBinsInterpreter(this.NumFftBins, channelStartBins);
            var channelInputCalVals = channelStartBinsInterpreter.BinsToChannelsByAverage(binInputCals).ToList();
            var channelGainAdjusts = channelStartBinsInterpreter.BinsToChannelsByAverage(gainAdjusts).ToList();

            // Throws InvalidCastException if the BinGains item is not a PropertyGroup.
            var binGains = ((PropertyGroup)eulearActionParamsForProgram.PropertyToActOn[WdrcPropertyItemIds.WdrcModule][WdrcPropertyItemIds.BinGains]).Select(p => p.GetDecimal());
            var channelGains = channelStartBinsInterpreter.BinsToChannelsByAverage(binGains).ToList();



            //Go through and do calculations for channel Gains & Inputs
            var channelInputLevels = new List<decimal>();
            // Reads only the first block; rawData[i] = 1310720 with cal 10, adjust 2 and FFT gain
            // 3 gives 60.2 − 8 − 3 = 49.2 → 49.
            for (var i = 0; i < numChannels; i++)
            {
                //(3.01 / 65536) * rawData - (binCalVal - gainAdjust) - FFTGain  = Channel Input Level (dBSPL)
                channelInputLevels.Add(CommonMath.StandardRound(((decimal)3.01 * (decimal)rawData[i] / (decimal)65536) - (channelInputCalVals[i] - channelGainAdjusts[i]) - gainForFftWindowing, 0));
            }

            // Offset into the second block; using numChannels here would shift every gain by one
            // entry whenever the count is odd.
            var startingIndex = numChannelsToReadInList;

            var channelCouplerGains = new List<decimal>();
            // Example: rawData[startingIndex + i] = 65536 adds 6.02 dB, so a channel gain of 20
            // yields 26.02, rounded to 26.
            for (var i = 0; i < numChannels; i++)
            {
                //( 6.02 / 65536 ) * rawData + channelGains = 2cc Coupler Gains ( dB )
                channelCouplerGains.Add(CommonMath.StandardRound(((decimal)6.02 * (decimal)rawData[startingIndex + i] / (decimal)65536) + channelGains[i], 0));
            }
            //End calculations for Channel Gains & Inputs

            //Now add values to Property Item and return
            var pi_channelInputLevels = new NumericCollectionPropertyItem(WdrcGetChannelInputsAnd2ccCouplerGainsActionIds.Out.ChannelInputLevels_dBSPL);
            pi_channelInputLevels.Values.AddRange(channelInputLevels);

            var pi_channelCouplerGains = new NumericCollectionPropertyItem(WdrcGetChannelInputsAnd2ccCouplerGainsActionIds.Out.Channel2ccCouplerGains_dB);
            pi_channelCouplerGains.Values.AddRange(channelCouplerGains);

            // Inputs come first and gains second in the returned array.
            return new PropertyItem[] { pi_channelInputLevels, pi_channelCouplerGains };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var pi_programToUse = new NumericPropertyItem(WdrcGetChannelInputsAnd2ccCouplerGainsActionIds.ProgramIndexToUse) { Value = 0 };

            return new PropertyGroup(WdrcGetChannelInputsAnd2ccCouplerGainsActionIds.Action, new PropertyItem[] { pi_programToUse });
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
