/*
 * Supplies the fixed string key for the noise/quiet logging read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseQuietLogging
{
    public static class NoiseQuietLoggingReadActionIds
    {
        public static readonly string Action = @"NoiseQuietLoggingReadAction";
    }
}
