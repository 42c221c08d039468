/*
 * Holds the PowerIn raw channel read action key and, in the nested Out class, the
 * ChannelLog2PowerValues key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.PowerIn
{
    public static class PowerInReadChannelValuesRawActionIds
    {
        public static readonly string Action = @"PowerInReadChannelValuesRawAction";

        public static class Out
        {
            public static readonly string ChannelLog2PowerValues = @"ChannelLog2PowerValues";
        }
    }
}
