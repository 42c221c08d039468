/*
 * Builds the default ENR module group: module-level smoothing factors and an active-channel count,
 * followed by a Channels group with one group per channel index up to the maximum. The chosen
 * EnrVersion decides which extra items appear. Version1 gets none. Version2 adds both speech
 * smoothing factors at module level. Version3 adds the non-adaptive factor at module level and the
 * adaptive one inside every channel. Versions 2 and 3 also add an upper noise threshold to each
 * channel.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    /// <summary>
    /// Creates a PropertyGroup representing ENR module properties
    /// </summary>
    internal class EnrPropertyItemFactory
    {
        /// <summary>
        /// Creates properties for the <see cref="TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR.EnrPropertyItemIds.EnrModule" /> module.
        /// </summary>
        /// <param name="enrVersion">The version of ENR to create properties for</param>
        /// <param name="maximumNumberOfChannels">The maximum number of elements in the Channels group, some versions of ENR restrict this to below NFFT/2</param>
        public EnrPropertyItemFactory(EnrVersion enrVersion, int maximumNumberOfChannels)
        {
            EnrVersionToCreatePropertiesFor = enrVersion;
            MaximumNumberOfChannels = maximumNumberOfChannels;
        }

        private EnrPropertyItemFactory.EnrVersion EnrVersionToCreatePropertiesFor { get; set; }
        private int MaximumNumberOfChannels { get; set; }

        public PropertyGroup CreateProperties()
        {
            // All channels start active, so the active count equals the size of the Channels
            // group.
            var numberOfActiveChannels = MaximumNumberOfChannels;
            var items = new List<PropertyItem>()
            {
                StandardPropertyItemFactories.CreateBooleanItem(EnrPropertyItemIds.Enabled, false),
                new NumericPropertyItem(EnrPropertyItemIds.NoiseHoldSmoothingFactor) { Value = 13 },
                new NumericPropertyItem(EnrPropertyItemIds.NoiseFallingSmoothingFactor) { Value = 6 },
                new NumericPropertyItem(EnrPropertyItemIds.NoiseNormalSmoothingFactor) { Value = 9 },
                new NumericPropertyItem(EnrPropertyItemIds.NumberOfActiveChannels) { Value = numberOfActiveChannels }
            };

            // This condition holds for both Version2 and Version3.
            if (EnrVersionToCreatePropertiesFor != EnrPropertyItemFactory.EnrVersion.Version1)
            {
                items.Add(new NumericPropertyItem(EnrPropertyItemIds.SpeechNonAdaptiveSmoothingFactor) { Value = 4 });
            }

            // Only Version2 keeps the adaptive speech smoothing factor at module level. Version3
            // places it in each channel instead.
            if (EnrVersionToCreatePropertiesFor == EnrPropertyItemFactory.EnrVersion.Version2)
            {
                items.Add(new NumericPropertyItem(EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor) { Value = 9 });
            }

            items.Add(CreateChannelsItem());
            return new PropertyGroup(EnrPropertyItemIds.EnrModule, items);
        }

        private PropertyGroup CreateChannelsItem()
        {
            // A maximum of zero gives an empty Channels group, and a negative maximum makes
            // Enumerable.Range throw ArgumentOutOfRangeException.
            var channelItems = Enumerable.Range(0, MaximumNumberOfChannels).Select(CreateChannel).Cast<PropertyItem>().ToList();
            return new PropertyGroup(EnrPropertyItemIds.Channels, channelItems);
        }

        private PropertyGroup CreateChannel(int channelIndex)
        {
            // Channel i starts at bin i; for example, channel 3 starts at bin 3.
            var startBinOfChannel = channelIndex;
            var items = new List<PropertyItem>()
            {
                new NumericPropertyItem(EnrPropertyItemIds.StartBin) { Value = startBinOfChannel },
                new NumericPropertyItem(EnrPropertyItemIds.MaxAttenuation_dB) { Value = 10 },
                new NumericPropertyItem(EnrPropertyItemIds.SnrThreshold_dB) { Value = 10 },
                new NumericPropertyItem(EnrPropertyItemIds.NoiseThreshold_dBSPL) { Value = 45 },
                new NumericPropertyItem(EnrPropertyItemIds.ExpansionTransitionRatio) { Value = 0.7M },
                new NumericPropertyItem(EnrPropertyItemIds.NoiseReductionRatio_dB_Per_dBSPL) { Value = 0.3M }
            };

            if (EnrVersionToCreatePropertiesFor != EnrPropertyItemFactory.EnrVersion.Version1)
            {
                items.Add(new NumericPropertyItem(EnrPropertyItemIds.UpperNoiseThreshold_dBSPL) { Value = 70 });
            }

            // This mirrors the module-level check above. For Version3 the adaptive factor, with
            // the same default of 9, is repeated in every channel group.
            if (EnrVersionToCreatePropertiesFor == EnrPropertyItemFactory.EnrVersion.Version3)
            {
                items.Add(new NumericPropertyItem(EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor) { Value = 9 });
            }

            // The group id is the bare index, such as "0" or "1".
            return new PropertyGroup(channelIndex.ToString(), items);
        }

        public enum EnrVersion
        {
            Version1,
            Version2,
            Version3
        }
    }
}
