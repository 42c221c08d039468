/*
 * Holds the string keys for the PowerIn module and its items. Channels and StartBin have the same
 * text as keys in other module classes.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.PowerIn
{
    public static class PowerInPropertyItemIds
    {
        public static readonly string PowerInModule = @"PowerInModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string LeakyIntegratorTimeConstant_ms = @"LeakyIntegratorTimeConstant_ms";
        public static readonly string Channels = @"Channels";
        public static readonly string StartBin = @"StartBin";
    }
}
