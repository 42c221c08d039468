/*
 * Reads and writes the CAS settings of one program by wrapping lookups in its property group with
 * typed getters. Channel count and start bins are delegated to a ChannelsPropertyItemInterpreter
 * built over the same group from the active-channel, channels and start-bin ids. The loud-detect
 * threshold is stored as a percentage of channels. The threshold methods convert between that
 * percentage and a channel count, using the active channel count when channels exist and the FFT
 * bin count otherwise. GetPointsOrNull and the loud-detect setter check for a missing item before
 * touching it.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters
{
    internal class CasPropertiesInterpreter
    {
        // ReSharper disable once IdentifierTypo
        public CasPropertiesInterpreter(PropertyGroup casPropertyGroup)
        {
            CasPropertyGroup = casPropertyGroup;
            // The channel interpreter gets the group itself plus the three item ids. Every channel
            // query below reads through it.
            ChannelsPropertyItemInterpreter = new ChannelsPropertyItemInterpreter(casPropertyGroup,
                                                                                  CasPropertyItemIds.NumberOfActiveChannels,
                                                                                  CasPropertyItemIds.Channels,
                                                                                  CasPropertyItemIds.StartBin);
        }

        private PropertyGroup CasPropertyGroup { get; set; }

        public bool HasChannels => ChannelsPropertyItemInterpreter.HasChannels;

        private ChannelsPropertyItemInterpreter ChannelsPropertyItemInterpreter { get; set; }

        public bool MinGainsEnabled => CasPropertyGroup[CasPropertyItemIds.MinGainEnabled].AsBoolOrFalseIfNull();

        public bool AdaptiveEnabled => CasPropertyGroup[CasPropertyItemIds.AdaptiveEnabled].AsBoolOrFalseIfNull();

        /// <summary>
        /// True when the group yields a non-null loud-detect enabled item. Callers can test this
        /// before relying on the loud-detect methods.
        /// </summary>
        public bool HasLoudDetectProperties => GetLoudDetectEnabledItem().IsNotNull();

        public void ThrowIfNumberOfActiveChannelsIsInvalid()
        {
            ChannelsPropertyItemInterpreter.ThrowIfNumberOfActiveChannelsIsInvalid();
        }

        public int GetNumberOfActiveChannels()
        {
            return ChannelsPropertyItemInterpreter.NumberOfActiveChannels;
        }

        public IEnumerable<int> GetActiveChannelStartBins()
        {
            return ChannelsPropertyItemInterpreter.ActiveChannelStartBins;
        }

        public IEnumerable<NumericPropertyItem> GetActiveChannelStartBinItems()
        {
            return ChannelsPropertyItemInterpreter.ActiveChannelStartBinItems;
        }

        public IEnumerable<Point2D> GetMaxGainPoints_dB()
        {
            // The four fixed point getters expect their item to be present. GetPointsOrNull serves
            // the optional point items.
            return CasPropertyGroup[CasPropertyItemIds.MaximumGains_dB].AsPoints().Value;
        }

        public IEnumerable<Point2D> GetMolPoints_dBSPL()
        {
            return CasPropertyGroup[CasPropertyItemIds.MaximumOutputLimits_dBSPL].AsPoints().Value;
        }

        public IEnumerable<Point2D> GetAudPoints_dBSPL()
        {
            return CasPropertyGroup[CasPropertyItemIds.AudibilityTargets_dBSPL].AsPoints().Value;
        }

        public IEnumerable<Point2D> GetComfPoints_dBSPL()
        {
            return CasPropertyGroup[CasPropertyItemIds.ComfortTargets_dBSPL].AsPoints().Value;
        }

        public IEnumerable<Point2D> GetMinGainPointsOrNull_dB()
        {
            return GetPointsOrNull(CasPropertyItemIds.MinGains_dB);
        }

        public PointCollection GetWapNoiseThresholdsByChannelEndFrequencyHzOrNull_dBSPL()
        {
            // Returns the PointCollection as that type, not as IEnumerable, so callers get its
            // members directly.
            return GetPointsOrNull(CasPropertyItemIds.WapNoiseLevelThresholdsByChannelEndFrequencyHz_dBSPL);
        }

        public bool GetLoudDetectEnabled()
        {
            return GetLoudDetectEnabledItem().AsBoolOrFalseIfNull();
        }

        private PropertyItem GetLoudDetectEnabledItem()
        {
            return CasPropertyGroup[CasPropertyItemIds.LoudDetectEnabled];
        }

        public void SetLoudDetectEnabled(bool value)
        {
            GetLoudDetectEnabledItem().SafeSetBool(value);
        }

        public decimal? GetLoudDetectThresholdPercentOfChannels()
        {
            return GetLoudDetectThresholdPercentOfChannelsItem().GetOptionalDecimal();
        }

        private PropertyItem GetLoudDetectThresholdPercentOfChannelsItem()
        {
            return CasPropertyGroup[CasPropertyItemIds.LoudDetectThresholdPercentOfChannels];
        }

        public int? GetLoudDetectThresholdNumberOfChannels(int numberOfFftBins)
        {
            decimal? percentOfChannels = GetLoudDetectThresholdPercentOfChannels();
            // Without a stored percentage there is no threshold, so null is returned before any
            // channel count is worked out.
            if (percentOfChannels == null)
            {
                return null;
            }
            int numberOfChannels = GetEffectiveNumberOfChannels(numberOfFftBins);
            // The enabled flag is read here and passed on. For example, enabled with 25 percent
            // and 16 active channels gives 25 × 16 / 100 = 4.
            return GetLoudDetectThresholdNumberOfChannels(GetLoudDetectEnabled(), percentOfChannels.Value, numberOfChannels, numberOfFftBins);
        }

        private int GetEffectiveNumberOfChannels(int numberOfFftBins)
        {
            // Without a channel setup, each FFT bin counts as one channel. With 64 bins and no
            // channels, the count is 64.
            return HasChannels ? GetNumberOfActiveChannels() : numberOfFftBins;
        }

        public static int GetLoudDetectThresholdNumberOfChannels(bool loudDetectEnabled, decimal loudDetectThresholdPercentOfChannels, int numberOfChannels, int numberOfFftBins)
        {
            // When enabled, percent × channels / 100 is computed in decimal, cast to double and
            // rounded by StandardRound. For example, 12.5 percent of 20 channels gives 2.5 before
            // rounding. When disabled, the result is numberOfFftBins + 1, so 64 bins give 65.
            return CommonMath.StandardRound((double)(loudDetectEnabled ? loudDetectThresholdPercentOfChannels * numberOfChannels / 100 : numberOfFftBins + 1));
        }

        public void SetLoudDetectThresholdNumberOfChannels(int value, int numberOfFftBins)
        {
            var propertyItem = GetLoudDetectThresholdPercentOfChannelsItem();
            // A group without the percentage item is left untouched, so the call does nothing
            // instead of failing.
            if (propertyItem.IsNull())
            {
                return;
            }
            int channelsCount = GetEffectiveNumberOfChannels(numberOfFftBins);
            // This is the inverse of the getter: value × 100 / channels. For example, 4 of 16
            // channels stores 25. The early decimal cast keeps the fraction, so 3 of 16 stores
            // 18.75. A channel count of zero makes the decimal division throw
            // DivideByZeroException.
            decimal newPercentOfChannels = (decimal)value * 100 / channelsCount;
            propertyItem.SetDecimal(newPercentOfChannels);
        }

        public PointCollection GetPointsOrNull(string propertyItemId)
        {
            var propertyItem = CasPropertyGroup[propertyItemId];
            // The item is checked first, so a missing item yields null rather than a call on it.
            return propertyItem.IsNotNull() ? propertyItem.AsPoints().Value : null;
        }

        public decimal GetDecimal(string propertyItemId)
        {
            return CasPropertyGroup[propertyItemId].GetDecimal();
        }

        public decimal? GetOptionalDecimal(string propertyItemId)
        {
            return CasPropertyGroup[propertyItemId].GetOptionalDecimal();
        }

        public bool GetBool(string propertyItemId)
        {
            return CasPropertyGroup[propertyItemId].AsBool();
        }

        public bool? GetOptionalBool(string propertyItemId)
        {
            return CasPropertyGroup[propertyItemId].AsOptionalBool();
        }
    }
}
