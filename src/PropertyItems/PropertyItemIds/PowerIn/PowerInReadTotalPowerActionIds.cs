/*
 * Holds the PowerIn total-power read action key and, in the nested Out class, the TotalPower_dB
 * key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.PowerIn
{
    public static class PowerInReadTotalPowerActionIds
    {
        public static readonly string Action = @"PowerInReadTotalPowerAction";

        public static class Out
        {
            public static readonly string TotalPower_dB = @"TotalPower_dB";
        }
    }
}
