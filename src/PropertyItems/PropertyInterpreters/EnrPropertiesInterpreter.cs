/*
 * Answers questions about an ENR module's settings by combining two helpers built at construction.
 * One is a channel reader over the ENR property group using the ENR ids, and the other is a
 * start-bins helper fed with the FFT bin count and the active channels' start bins. The start-bins
 * helper copies those bins when built, so channel widths and single- and multi-bin counts reflect
 * the state at construction, while per-channel and group-level values are read live. The ThrowIf
 * methods range-check items and skip absent ones. GetEnrVersion infers the layout from where the
 * speech adaptive smoothing factor lives.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters
{
    internal class EnrPropertiesInterpreter
    {
        public EnrPropertiesInterpreter(FftBins fftBins, PropertyGroup enrPropertyGroup)
        {
            EnrPropertyGroup = enrPropertyGroup;
            ChannelsPropertyItemInterpreter = new ChannelsPropertyItemInterpreter(enrPropertyGroup, 
                                        PropertyItemIds.ENR.EnrPropertyItemIds.NumberOfActiveChannels,
                                        PropertyItemIds.ENR.EnrPropertyItemIds.Channels,
                                        PropertyItemIds.ENR.EnrPropertyItemIds.StartBin);
            // Must follow the channel reader's creation, because the start bins come from it; they
            // are enumerated and copied at this point.
            ChannelStartBinsInterpreter = new ChannelStartBinsInterpreter(fftBins.NumberOfBins, ChannelsPropertyItemInterpreter.ActiveChannelStartBins);
        }

        private PropertyGroup EnrPropertyGroup { get; set; }
        private ChannelsPropertyItemInterpreter ChannelsPropertyItemInterpreter { get; set; }
        private ChannelStartBinsInterpreter ChannelStartBinsInterpreter { get; set; }

        public bool EnrIsEnabled
        {
            get
            {
                return GetEnrIsEnabled(EnrPropertyGroup);
            }
        }
        /// <summary>
        /// Static, so the enabled flag can be read from a group without building the interpreter
        /// and its channel helpers.
        /// </summary>
        public static bool GetEnrIsEnabled(PropertyGroup enrPropertyGroup)
        {
            return enrPropertyGroup[PropertyItemIds.ENR.EnrPropertyItemIds.Enabled].AsBool();
        }

        public void ThrowIfChannelConfigurationIsInvalid()
        {
            // Checks the active count first, then the start-bin rules; the start bins checked are
            // the ones copied at construction.
            ChannelsPropertyItemInterpreter.ThrowIfNumberOfActiveChannelsIsInvalid();
            ChannelStartBinsInterpreter.ThrowIfInvalid();
        }

        public IEnumerable<int> GetActiveChannelStartBins()
        {
            return ChannelsPropertyItemInterpreter.ActiveChannelStartBins;
        }

        public IEnumerable<decimal> GetActiveChannelDecimalsFor(string channelPropertyId)
        {
            return ChannelsPropertyItemInterpreter.GetActiveChannelDecimalsFor(channelPropertyId);
        }

        public IEnumerable<PropertyGroup> GetActiveChannels()
        {
            return ChannelsPropertyItemInterpreter.ActiveChannels;
        }

        public IEnumerable<int> GetActiveChannelBinWidths()
        {
            // Widths come from the start bins copied at construction, so later edits to the
            // channels are not reflected.
            return ChannelStartBinsInterpreter.NumberOfBinsPerChannel;
        }

        public long GetNumberOfActiveSingleBinChannels()
        {
            // Counts only the leading run of single-bin channels, which covers all of them once
            // ThrowIfChannelConfigurationIsInvalid has passed.
            return ChannelStartBinsInterpreter.NumberOfSingleBinChannels;
        }

        public long GetNumberOfActiveMultiBinChannels()
        {
            return ChannelStartBinsInterpreter.NumberOfMultiBinChannels;
        }

        public void ThrowIfSnrThresholdsAreInvalid(decimal min, decimal max)
        {
            ChannelsPropertyItemInterpreter.ThrowIfActiveChannelValuesOutOfRangeFor(PropertyItemIds.ENR.EnrPropertyItemIds.SnrThreshold_dB, min, max, "dB");
        }

        public void ThrowIfSmoothingFactorsAreInvalid(decimal min, decimal max)
        {
            // These group-level factors are checked only when present in the ENR group.
            var nonChannelSmoothingFactors = new string[]
            {
                PropertyItemIds.ENR.EnrPropertyItemIds.NoiseFallingSmoothingFactor,
                PropertyItemIds.ENR.EnrPropertyItemIds.NoiseHoldSmoothingFactor,
                PropertyItemIds.ENR.EnrPropertyItemIds.NoiseNormalSmoothingFactor,
                PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor,
                PropertyItemIds.ENR.EnrPropertyItemIds.SpeechNonAdaptiveSmoothingFactor,
            };
            foreach (var nonChannelSmoothingFactor in nonChannelSmoothingFactors)
            {
                ThrowIfNonChannelValueOutOfRangeFor(nonChannelSmoothingFactor, min, max, string.Empty);
            }
            // The speech adaptive factor is checked a second time per channel, because
            // GetEnrVersion shows it may sit on the group or in each channel. Channels without it
            // are skipped.
            ChannelsPropertyItemInterpreter.ThrowIfActiveChannelValuesOutOfRangeFor(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor, min, max, string.Empty);
        }

        private void ThrowIfNonChannelValueOutOfRangeFor(string nonChannelPropertyItemId, decimal min, decimal max, string units)
        {
            // A missing item is not an error here, so a layout without one of these factors
            // passes.
            if (!EnrPropertyGroup.HasChildPropertyItem(nonChannelPropertyItemId))
            {
                return;
            }
            var value = EnrPropertyGroup[nonChannelPropertyItemId].GetDecimal();
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(nonChannelPropertyItemId, units, value, min, max);
        }

        public IEnumerable<decimal> GetActiveChannelsSnrThresholds()
        {
            // Values come only from active channels that have the item, in channel order; the
            // other per-channel getters below work the same way.
            return GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.SnrThreshold_dB);
        }

        public IEnumerable<decimal> GetActiveChannelsSpeechAdaptiveSmoothingFactors()
        {
            return GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor);
        }

        public IEnumerable<decimal> GetActiveChannelsMaxAttenuations()
        {
            return GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.MaxAttenuation_dB);
        }

        public void ThrowIfMaxAttenuationsAreInvalid(decimal min, decimal max)
        {
            ChannelsPropertyItemInterpreter.ThrowIfActiveChannelValuesOutOfRangeFor(PropertyItemIds.ENR.EnrPropertyItemIds.MaxAttenuation_dB, min, max, "dB");
        }

        public IEnumerable<decimal> GetActiveChannelsNoiseReductionRatios()
        {
            return GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseReductionRatio_dB_Per_dBSPL);
        }

        public void ThrowIfNoiseReductionRatiosAreInvalid(decimal min, decimal max)
        {
            ChannelsPropertyItemInterpreter.ThrowIfActiveChannelValuesOutOfRangeFor(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseReductionRatio_dB_Per_dBSPL, min, max, "dB/dB SPL");
        }

        public void ThrowIfLowNoiseLevelThresholdsAreInvalid(decimal min, decimal max)
        {
            ChannelsPropertyItemInterpreter.ThrowIfActiveChannelValuesOutOfRangeFor(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseThreshold_dBSPL, min, max, "dB SPL");
        }

        public IEnumerable<decimal> GetActiveChannelsExpansionTransitionRatios()
        {
            return GetActiveChannelDecimalsFor(PropertyItemIds.ENR.EnrPropertyItemIds.ExpansionTransitionRatio);
        }

        public void ThrowIfExpansionTransitionRatiosAreInvalid(decimal min, decimal max)
        {
            ChannelsPropertyItemInterpreter.ThrowIfActiveChannelValuesOutOfRangeFor(PropertyItemIds.ENR.EnrPropertyItemIds.ExpansionTransitionRatio, min, max, string.Empty);
        }

        public void ThrowIfUpperNoiseThresholdsAreInvalid(decimal min, decimal max)
        {
            ChannelsPropertyItemInterpreter.ThrowIfActiveChannelValuesOutOfRangeFor(PropertyItemIds.ENR.EnrPropertyItemIds.UpperNoiseThreshold_dBSPL, min, max, "dB SPL");
        }

        public EnrPropertyItemFactory.EnrVersion GetEnrVersion()
        {
            // First throws InvalidOperationException if the channel group has no entries.
            var firstChannel = ChannelsPropertyItemInterpreter.ChannelsPropertyGroup.First();
            // Version3 keeps the speech adaptive factor per channel, checked on the first channel
            // only. Version2 keeps it on the ENR group, and Version1 has it in neither place.
            if (firstChannel.HasChildPropertyItem(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor))
            {
                return EnrPropertyItemFactory.EnrVersion.Version3;
            }
            else if (EnrPropertyGroup.HasChildPropertyItem(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor))
            {
                return EnrPropertyItemFactory.EnrVersion.Version2;
            }
            return EnrPropertyItemFactory.EnrVersion.Version1;
        }

        public decimal GetSpeechAdaptiveSmoothingFactor()
        {
            return GetNonChannelDecimalFor(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechAdaptiveSmoothingFactor);
        }

        private decimal GetNonChannelDecimalFor(string propertyItemId)
        {
            // There is no presence check here, unlike ThrowIfNonChannelValueOutOfRangeFor, so
            // these getters expect the item to exist on the ENR group itself.
            return EnrPropertyGroup[propertyItemId].GetDecimal();
        }

        public decimal GetSpeechNonAdaptiveSmoothingFactor()
        {
            return GetNonChannelDecimalFor(PropertyItemIds.ENR.EnrPropertyItemIds.SpeechNonAdaptiveSmoothingFactor);
        }

        public decimal GetNoiseHoldSmoothingFactor()
        {
            return GetNonChannelDecimalFor(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseHoldSmoothingFactor);
        }

        public decimal GetNoiseFallingSmoothingFactor()
        {
            return GetNonChannelDecimalFor(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseFallingSmoothingFactor);
        }

        public decimal GetNoiseNormalSmoothingFactor()
        {
            return GetNonChannelDecimalFor(PropertyItemIds.ENR.EnrPropertyItemIds.NoiseNormalSmoothingFactor);
        }
    }
}
