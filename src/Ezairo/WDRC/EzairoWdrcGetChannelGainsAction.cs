/*
 * Reads one raw value per active WDRC channel of the selected program and reports each as a
 * channel gain in dB, with no calibration terms. The program comes from the ProgramIndexToUse
 * input declared in CreateActionDefinition, and the channel count comes from the program's
 * properties.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    /// <summary>
    /// Gets the channel gains.
    /// </summary>
    /// <seealso cref="TorreVik.Eulear.EulearApi.EulearAction" />
    /// <remarks>
    /// Reads from additional parameter 8482994
    /// </remarks>
    internal class EzairoWdrcGetChannelGainsAction : EulearAction
    {
        #region Constructors 
        public EzairoWdrcGetChannelGainsAction(int numFftBins, decimal sampleRateHz, int maxNumPrograms)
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
            var eulearActionParamsForProgram = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, WdrcGetChannelGainsActionIds.ProgramIndexToUse, this.MaxNumPrograms);
            var numChannels = EzairoWdrcLiveDisplayUtilities.GetNumberOfActiveWdrcChannels(eulearActionParamsForProgram.PropertyToActOn);
            // The read length equals numChannels, which is also the loop bound below, so each raw
            // value is used once.
            var rawData = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(eulearActionParamsForProgram.ConnectionAgent, 8482994, numChannels).ToList();

            var channelGains = new List<decimal>();
            // Scaling is linear: rawData = 65536 gives 6.02 dB, 32768 gives 3.01 → 3, and -65536
            // gives -6.02 → -6 after StandardRound(…, 0).
            for (var i = 0; i < numChannels; i++)
            {
                //(6.02 / 65536) * rawData = Channel Gains (dB)
                channelGains.Add(CommonMath.StandardRound(((decimal)6.02 * (decimal)rawData[i] / (decimal)65536), 0));
            }

            var pi_channelGains = new NumericCollectionPropertyItem(WdrcGetChannelGainsActionIds.Out.ChannelGains_dB);
            pi_channelGains.Values.AddRange(channelGains);

            // The returned array holds the one collection item, in channel order.
            return new PropertyItem[] { pi_channelGains };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // The only input is the program index, defaulting to program 0; DoAction looks it up
            // by the same id.
            var pi_programToUse = new NumericPropertyItem(WdrcGetChannelGainsActionIds.ProgramIndexToUse) { Value = 0 };

            return new PropertyGroup(WdrcGetChannelGainsActionIds.Action, new PropertyItem[] { pi_programToUse });
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <summary>
        /// Marked public, with no tags, like the other WDRC live display actions here.
        /// </summary>
        public override bool IsPublic()
        {
            return true;
        }
        #endregion
    }
}
