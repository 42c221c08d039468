/*
 * Holds the WDRC channel coupler-gains action key and the ProgramIndexToUse key, plus the
 * Channel2ccCouplerGains_dB key in the nested Out class.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    public static class WdrcGetChannel2ccCouplerGainsActionIds
    {
        public static readonly string Action = @"WdrcGetChannel2ccCouplerGainsAction";

        public static readonly string ProgramIndexToUse = @"ProgramIndexToUse";

        public static class Out
        {
            public static readonly string Channel2ccCouplerGains_dB = @"Channel2ccCouplerGains_dB";
        }
    }
}
