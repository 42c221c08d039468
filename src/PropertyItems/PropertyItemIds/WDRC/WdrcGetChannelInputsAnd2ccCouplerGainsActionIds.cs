/*
 * Holds the WDRC channel-inputs-and-coupler-gains action key and the ProgramIndexToUse key. Its
 * two Out keys have the same text as the single Out keys of the channel-inputs and channel
 * coupler-gains actions.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    public static class WdrcGetChannelInputsAnd2ccCouplerGainsActionIds
    {
        public static readonly string Action = @"WdrcGetChannelInputsAnd2ccCouplerGainsAction";

        public static readonly string ProgramIndexToUse = @"ProgramIndexToUse";

        public static class Out
        {
            public static readonly string ChannelInputLevels_dBSPL = @"ChannelInputLevels_dBSPL";
            public static readonly string Channel2ccCouplerGains_dB = @"Channel2ccCouplerGains_dB";
        }
    }
}
