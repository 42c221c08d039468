/*
 * Holds the string keys for the standby module and its items. The _s and _ms tails are part of the
 * key text.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Standby
{
    public static class StandbyPropertyItemIds
    {
        public static readonly string StandbyModule = @"StandbyModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string TimeThreshold_s = @"TimeThreshold_s";
        public static readonly string NumberOfBeeps = @"NumberOfBeeps";
        public static readonly string BeepLength_ms = @"BeepLength_ms";
    }
}
