/*
 * Holds the WDRC channel-inputs action key and the ProgramIndexToUse key, plus the
 * ChannelInputLevels_dBSPL key in the nested Out class.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    public static class WdrcGetChannelInputsActionIds
    {
        public static readonly string Action = @"WdrcGetChannelInputsAction";

        public static readonly string ProgramIndexToUse = @"ProgramIndexToUse";

        public static class Out
        {
            public static readonly string ChannelInputLevels_dBSPL = @"ChannelInputLevels_dBSPL";
        }
    }
}
