/*
 * Builds the default WDRC property group for given numbers of FFT bins, compression channels and
 * knee points. The group holds one gain item per bin at 20, a channels group, the active-channel
 * count 1, the active knee-point count min(2, MaxNumKneePoints) and an output-limiting switch set
 * to off. Each channel carries its start bin, expander settings of ratio 0.7, attack 20 and
 * release 200, a knee-points group and one output-limiting knee point.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
    internal class WdrcPropertyItemFactory
    {
        public WdrcPropertyItemFactory(FftBins fftBins, int maxNumCompressionChannels, int maxNumKneePoints)
        {
            FftBins = fftBins;
            MaxNumCompressionChannels = maxNumCompressionChannels;
            MaxNumKneePoints = maxNumKneePoints;
        }

        private FftBins FftBins { get; set; }

        private int MaxNumCompressionChannels { get; set; }

        private int MaxNumKneePoints { get; set; }

        public PropertyGroup CreateProperties()
        {
            var items = new List<PropertyItem>();
            // Bin gain items are named by index. For example, 64 bins give items "0" through "63".
            for (int i = 0; i < FftBins.NumberOfBins; i++)
            {
                var item = new NumericPropertyItem(i.ToString()) { Value = 20m };
                items.Add(item);
            }

            var binGainsGroup = new PropertyGroup(WdrcPropertyItemIds.BinGains, items);
            var channelsGroup = CreateChannelsPropertyGroup();
            // The initial knee-point count is capped at the maximum. A maximum of 1 gives 1, and a
            // maximum of 4 gives 2.
            int initialNumberOfKneePoints = System.Math.Min(2, MaxNumKneePoints);

            var activeChannelsItem = new NumericPropertyItem(WdrcPropertyItemIds.NumberOfActiveChannels) { Value = 1m };
            var activeKneePointsPerChannelItem = new NumericPropertyItem(WdrcPropertyItemIds.NumberOfActiveKneePointsPerChannel) { Value = initialNumberOfKneePoints };
            var outputLimitingEnabledItem = StandardPropertyItemFactories.CreateBooleanItem(WdrcPropertyItemIds.OutputLimitingEnabled, false);

            var propertyItems = new[]
            {
                binGainsGroup,
                channelsGroup,
                activeChannelsItem,
                activeKneePointsPerChannelItem,
                outputLimitingEnabledItem
            };
            return new PropertyGroup(WdrcPropertyItemIds.WdrcModule, propertyItems);
        }

        private PropertyItem CreateChannelsPropertyGroup()
        {
            // Channel i is created with i as its start bin, so channels start at bins 0, 1, 2 and
            // so on up to MaxNumCompressionChannels - 1. Select is deferred, so CreateChannel runs
            // when the sequence is enumerated.
            var channelItems = Enumerable.Range(0, MaxNumCompressionChannels).Select(CreateChannel);
            return new PropertyGroup(WdrcPropertyItemIds.Channels, channelItems);
        }

        private PropertyItem CreateChannel(int startBinIndex)
        {
            var childPropertyItems = new[]
            {
                new NumericPropertyItem(WdrcPropertyItemIds.StartBin) { Value = startBinIndex },
                new NumericPropertyItem(WdrcPropertyItemIds.ExpanderCompressionRatio) { Value = 0.7m },
                new NumericPropertyItem(WdrcPropertyItemIds.ExpanderAttack_ms) { Value = 20 },
                new NumericPropertyItem(WdrcPropertyItemIds.ExpanderRelease_ms) { Value = 200 },
                CreateKneePointsPropertyGroup(),
                CreateOutputLimitingKneePointPropertyGroup(),
            };
            // Each channel group is named after its start bin, which equals its position.
            return new PropertyGroup(startBinIndex.ToString(), childPropertyItems);
        }

        private PropertyItem CreateKneePointsPropertyGroup()
        {
            var kneePointItems = Enumerable.Range(0, MaxNumKneePoints).Select(CreateInputKneePointPropertyGroup);
            return new PropertyGroup(WdrcPropertyItemIds.KneePoints, kneePointItems);
        }

        private PropertyItem CreateOutputLimitingKneePointPropertyGroup()
        {
            // Arguments map as threshold 80, ratio 20, attack 5 and release 50.
            var childPropertyItems = CreateKneePointChildProperties(80, 20, 5, 50);
            return new PropertyGroup(WdrcPropertyItemIds.OutputLimitingKneePoint, childPropertyItems);
        }

        private PropertyItem CreateInputKneePointPropertyGroup(int index)
        {
            int initialThreshold = 45;
            var initialAttack = 15;
            var initialRelease = 150;
            var initialRatio = 2;
            // Knee point 0 gets threshold 40, ratio 1 and zero attack and release. Every later
            // knee point keeps threshold 45, ratio 2, attack 15 and release 150.
            if (index == 0)
            {
                initialThreshold = 40;
                initialAttack = 0;
                initialRelease = 0;
                initialRatio = 1;
            }
            // The parameter order is threshold, ratio, attack, release, so ratio sits second.
            var childPropertyItems = CreateKneePointChildProperties(initialThreshold, initialRatio, initialAttack, initialRelease);
            return new PropertyGroup(index.ToString(), childPropertyItems);
        }

        private IEnumerable<PropertyItem> CreateKneePointChildProperties(int initialThreshold, decimal initialRatio, int initialAttack, int initialRelease)
        {
            return new PropertyItem[]
            {
                new NumericPropertyItem(WdrcPropertyItemIds.Threshold_dBSPL) { Value = initialThreshold },
                new NumericPropertyItem(WdrcPropertyItemIds.CompressionRatio) { Value = initialRatio },
                new NumericPropertyItem(WdrcPropertyItemIds.Attack_ms) { Value = initialAttack },
                new NumericPropertyItem(WdrcPropertyItemIds.Release_ms) { Value = initialRelease },
            };
        }
    }
}
