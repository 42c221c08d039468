/*
 * Holds the string keys for the MCNS module, its channel layout and its expansion and timing
 * items. The expansion and time-constant keys have the same text as those in McePropertyItemIds.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCNS
{
    public static class McnsPropertyItemIds
    {
        public static readonly string McnsModule = @"McnsModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string Channels = @"Channels";
        /// <summary>
        /// NumberOfActiveChannels and StartBin have the same text as the matching keys in
        /// WdrcPropertyItemIds.
        /// </summary>
        public static readonly string NumberOfActiveChannels = @"NumberOfActiveChannels";
        public static readonly string StartBin = @"StartBin";
        public static readonly string ExpansionThreshold_dBSPL = @"ExpansionThreshold_dBSPL";
        public static readonly string ExpansionRatio = @"ExpansionRatio";
        public static readonly string OnsetTimeConstant_ms = @"OnsetTimeConstant_ms";
        public static readonly string OffsetTimeConstant_ms = @"OffsetTimeConstant_ms";
    }
}
