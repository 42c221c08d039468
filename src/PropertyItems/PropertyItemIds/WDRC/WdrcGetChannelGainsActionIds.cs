/*
 * Holds the WDRC channel-gains action key and the ProgramIndexToUse key, plus the ChannelGains_dB
 * key in the nested Out class.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    public static class WdrcGetChannelGainsActionIds
    {
        public static readonly string Action = @"WdrcGetChannelGainsAction";

        public static readonly string ProgramIndexToUse = @"ProgramIndexToUse";

        public static class Out
        {
            public static readonly string ChannelGains_dB = @"ChannelGains_dB";
        }
    }
}
