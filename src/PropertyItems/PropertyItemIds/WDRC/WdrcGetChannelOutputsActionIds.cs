/*
 * Holds the WDRC channel-outputs action key and the ProgramIndexToUse key, plus the
 * ChannelOutputLevels_dBSPL key in the nested Out class.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    public static class WdrcGetChannelOutputsActionIds
    {
        public static readonly string Action = @"WdrcGetChannelOutputsAction";

        public static readonly string ProgramIndexToUse = @"ProgramIndexToUse";

        public static class Out
        {
            public static readonly string ChannelOutputLevels_dBSPL = @"ChannelOutputLevels_dBSPL";
        }
    }
}
