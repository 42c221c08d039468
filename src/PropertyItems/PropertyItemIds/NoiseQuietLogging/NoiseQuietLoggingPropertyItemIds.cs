/*
 * Holds the string keys for the noise/quiet logging module, its Enabled item, and its NoiseCount
 * and QuietCount items.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseQuietLogging
{
    public static class NoiseQuietLoggingPropertyItemIds
    {
        public static readonly string NoiseQuietLoggingModule = @"NoiseQuietLoggingModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string NoiseCount = @"NoiseCount";
        public static readonly string QuietCount = @"QuietCount";
    }
}
