/*
 * Computes rounded per-channel 2cc coupler gains for one program. DoAction takes the channel count
 * and channel start bins from the program's properties and reads that many raw values from the
 * device. It converts the stored per-bin BinGains to per-channel values through a
 * ChannelStartBinsInterpreter built from NumFftBins and the start bins, then adds the scaled raw
 * value to each channel gain. CreateActionDefinition supplies the ProgramIndexToUse input,
 * defaulting to 0.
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
    /// Gets the current channel 2cc coupler gains.
    /// </summary>
    /// <seealso cref="TorreVik.Eulear.EulearApi.EulearAction" />
    /// <remarks>
    /// Reads from additional parameter 8470706
    /// </remarks>
    internal class EzairoWdrcGetChannel2ccCouplerGainsAction : EulearAction
    {
        #region Constructors
        public EzairoWdrcGetChannel2ccCouplerGainsAction(int numFftBins, decimal sampleRateHz, int maxNumPrograms)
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
            var eulearActionParamsForProgram = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, WdrcGetChannel2ccCouplerGainsActionIds.ProgramIndexToUse, this.MaxNumPrograms);

            var numChannels = EzairoWdrcLiveDisplayUtilities.GetNumberOfActiveWdrcChannels(eulearActionParamsForProgram.PropertyToActOn);
            var channelStartBins = EzairoWdrcLiveDisplayUtilities.GetChannelStartBins(eulearActionParamsForProgram.PropertyToActOn);
            // One raw value per active channel; ToList permits indexing by channel.
            var rawData = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(eulearActionParamsForProgram.ConnectionAgent, 8470706, numChannels).ToList();
            var channelStartBinsInterpreter = new ChannelStartBinsInterpreter(this.NumFftBins, channelStartBins);
            // The cast throws InvalidCastException if the BinGains item under WdrcModule is not a
            // PropertyGroup; Select is lazy and is consumed by BinsToChannelsByAverage on the next
            // line.
            var binGains = ((PropertyGroup)eulearActionParamsForProgram.PropertyToActOn[WdrcPropertyItemIds.WdrcModule][WdrcPropertyItemIds.BinGains]).Select(p => p.GetDecimal());
            // channelGains must hold at least numChannels entries or the loop below throws
            // ArgumentOutOfRangeException.
            var channelGains = channelStartBinsInterpreter.BinsToChannelsByAverage(binGains).ToList();

            var channelCouplerGains = new List<decimal>();
            // Example: rawData[i] = -32768 scales to 6.02 × -0.5 = -3.01; with a channel gain of
            // 20 the result 16.99 rounds to 17 under StandardRound(…, 0).
            for (var i = 0; i < numChannels; i++)
            {
                //( 6.02 / 65536 ) * rawData + channelGains = 2cc Coupler Gains ( dB )
                channelCouplerGains.Add(CommonMath.StandardRound(((decimal)6.02 * (decimal)rawData[i] / (decimal)65536) + channelGains[i], 0));
            }

            var pi_channelCouplerGains = new NumericCollectionPropertyItem(WdrcGetChannel2ccCouplerGainsActionIds.Out.Channel2ccCouplerGains_dB);
            pi_channelCouplerGains.Values.AddRange(channelCouplerGains);

            // If numChannels is 0 the loop adds nothing, so the single returned item carries an
            // empty list.
            return new PropertyItem[] { pi_channelCouplerGains };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var pi_programToUse = new NumericPropertyItem(WdrcGetChannel2ccCouplerGainsActionIds.ProgramIndexToUse) { Value = 0 };

            return new PropertyGroup(WdrcGetChannel2ccCouplerGainsActionIds.Action, new PropertyItem[] { pi_programToUse });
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
