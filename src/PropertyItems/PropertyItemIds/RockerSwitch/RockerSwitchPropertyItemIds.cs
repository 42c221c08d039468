/*
 * Holds the string keys for the rocker switch module and its Enabled, LongPressThreshold_s and
 * Mode items.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RockerSwitch
{
    public static class RockerSwitchPropertyItemIds
    {
        public static readonly string RockerSwitchModule = @"RockerSwitchModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string LongPressThreshold_s = @"LongPressThreshold_s";
        public static readonly string Mode = @"Mode";
    }
}
