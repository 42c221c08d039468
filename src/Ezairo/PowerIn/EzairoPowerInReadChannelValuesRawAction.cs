/*
 * Reads one word per channel from the log2-power command and returns the words unchanged as a
 * numeric collection. Unlike the total-power action, it does not apply fixed-point decoding to
 * these words. It takes no inputs and reads or writes no module properties.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.PowerIn
{
    class EzairoPowerInReadChannelValuesRawAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var words = eulearActionParams.ConnectionAgent.ReadData(EzairoPowerInConstants.ReadChannelLog2PowerCommand, EzairoPowerInConstants.NumChannels);
            var log2PowerValues = new NumericCollectionPropertyItem(PropertyItemIds.PowerIn.PowerInReadChannelValuesRawActionIds.Out.ChannelLog2PowerValues);
            // Words are added in the order they are returned, which matches the per-channel
            // indexing the total-power action uses for the same read.
            foreach (var word in words)
            {
                log2PowerValues.Values.Add(word);
            }
            
            return new[] { log2PowerValues };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.PowerIn.PowerInReadChannelValuesRawActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
