/*
 * Reads channel settings from a module's property group, using the ids for the channel list, the
 * active-channel count and the start bin that are given at construction. Every property looks
 * items up in the group again on each access, so results follow later edits. The active channels
 * are the first NumberOfActiveChannels entries of the channel list. Per-channel values are
 * collected only from active channels that contain the requested item.
 */
using System;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;
using System.Linq;


namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters
{
    internal class ChannelsPropertyItemInterpreter
    {
        public ChannelsPropertyItemInterpreter(PropertyGroup moduleWithChannels, string numberOfActiveChannelsId, string channelsId, string startBinsId)
        {
            ModuleWithChannels = moduleWithChannels;
            NumberOfActiveChannelsId = numberOfActiveChannelsId;
            ChannelsId = channelsId;
            StartBinsId = startBinsId;
        }

        private PropertyGroup ModuleWithChannels { get; set; }
        private string NumberOfActiveChannelsId { get; set; }
        private string ChannelsId { get; set; }
        private string StartBinsId { get; set; }

        #region Public

        public bool HasChannels
        {
            get
            {
                // Both lookups must succeed; the count validation below does nothing when either
                // is missing.
                return ChannelsPropertyGroup.IsNotNull() && NumberOfActiveChannelsPropertyItem.IsNotNull();
            }
        }
        public PropertyGroup ChannelsPropertyGroup
        {
            get
            {
                return ModuleWithChannels[ChannelsId] as PropertyGroup;
            }
        }
        private PropertyItem NumberOfActiveChannelsPropertyItem
        {
            get
            {
                return ModuleWithChannels[NumberOfActiveChannelsId];
            }
        }
        public int MaximumNumberOfActiveChannels
        {
            get
            {
                // The maximum is the number of child entries in the channel group, whatever the
                // active count says.
                return ChannelsPropertyGroup.Count();
            }
        }

        public IEnumerable<PropertyGroup> ActiveChannels
        {
            get
            {
                // Take with a count larger than the list yields the whole list, and with zero or a
                // negative count yields nothing. Cast throws InvalidCastException when enumerated
                // if a child is not a PropertyGroup.
                return ChannelsPropertyGroup
                    .Cast<PropertyGroup>()
                    .Take(NumberOfActiveChannels);
            }
        }

        public int NumberOfActiveChannels
        {
            get
            {
                // The stored decimal is cast to int, which drops any fraction; for example, 3.7
                // becomes 3.
                return (int) NumberOfActiveChannelsPropertyItem.GetDecimal();
            }
            set
            {
                NumberOfActiveChannelsPropertyItem.SetDecimal(value);
            }
        }

        public IEnumerable<int> ActiveChannelStartBins
        {
            get
            {
                // Start bins are truncated to int in the same way as the active count.
                return GetActiveChannelDecimalsFor(StartBinsId)
                    .Select(x => (int)x);
            }
        }

        public IEnumerable<NumericPropertyItem> ActiveChannelStartBinItems
        {
            get
            {
                return GetActiveChannelItemsFor(StartBinsId).Cast<NumericPropertyItem>();
            }
        }
        #endregion

        #region Methods

        public IEnumerable<decimal> GetActiveChannelDecimalsFor(string channelPropertyId)
        {
            return GetActiveChannelItemsFor(channelPropertyId).Select(p => p.GetDecimal());
        }

        public IEnumerable<PropertyItem> GetActiveChannelItemsFor(string channelPropertyId)
        {
            // Channels lacking the item are skipped rather than failing, so the result can hold
            // fewer values than there are active channels.
            return ActiveChannels
                .Where(c => c.HasChildPropertyItem(channelPropertyId))
                .Select(c => c[channelPropertyId]);
        }

        public void ThrowIfNumberOfActiveChannelsIsInvalid()
        {
            if (!HasChannels)
            {
                return;
            }
            var numActiveChannels = NumberOfActiveChannels;
            // Valid counts run from 1 to the channel list size inclusive; with 4 channels, both 0
            // and 5 throw.
            if (numActiveChannels < 1 || numActiveChannels > MaximumNumberOfActiveChannels)
            {
                throw new InvalidOperationException("Invalid number of active channels (" + numActiveChannels.ToString() + ").  It should be between 1 and " + MaximumNumberOfActiveChannels.ToString() + " inclusive.");
            }
        }

        public void ThrowIfActiveChannelValuesOutOfRangeFor(string channelPropertyItemId, decimal min, decimal max, string units)
        {
            GetActiveChannelDecimalsFor(channelPropertyItemId).ThrowInvalidOperationIfAnyOutOfRange(min, max, units, "Invalid channel " + channelPropertyItemId);
        }
        #endregion
    }
}
