/*
 * Holds the string keys for the MCE module, its Enabled item, and its expansion and timing items.
 * The _dBSPL and _ms tails are part of each key's text.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCE
{
    public static class McePropertyItemIds
    {
        public static readonly string MceModule = @"MceModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string ExpansionThreshold_dBSPL = @"ExpansionThreshold_dBSPL";
        public static readonly string ExpansionRatio = @"ExpansionRatio";
        public static readonly string OnsetTimeConstant_ms = @"OnsetTimeConstant_ms";
        public static readonly string OffsetTimeConstant_ms = @"OffsetTimeConstant_ms";
    }
}
