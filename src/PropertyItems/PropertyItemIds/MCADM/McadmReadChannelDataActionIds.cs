/*
 * Holds the MCADM read-channel-data action key and, in the nested Out class, the
 * PolarPatternWeighting key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM
{
    public static class McadmReadChannelDataActionIds
    {
        public static readonly string Action = @"McadmReadChannelDataAction";

        public static class Out
        {
            public static readonly string PolarPatternWeighting = @"PolarPatternWeighting";
        }
    }
}
