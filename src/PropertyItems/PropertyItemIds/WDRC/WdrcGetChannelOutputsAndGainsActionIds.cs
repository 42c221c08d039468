/*
 * Holds the WDRC channel-outputs-and-gains action key and the ProgramIndexToUse key. Its Out keys
 * repeat the text of the channel-outputs and channel-gains Out keys.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    public static class WdrcGetChannelOutputsAndGainsActionIds
    {
        public static readonly string Action = @"WdrcGetChannelOutputsAndGainsAction";

        public static readonly string ProgramIndexToUse = @"ProgramIndexToUse";

        public static class Out
        {
            public static readonly string ChannelOutputLevels_dBSPL = @"ChannelOutputLevels_dBSPL";
            public static readonly string ChannelGains_dB = @"ChannelGains_dB";
        }
    }
}
