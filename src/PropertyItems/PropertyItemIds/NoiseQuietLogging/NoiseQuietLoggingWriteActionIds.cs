/*
 * Supplies the fixed string key for the noise/quiet logging write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseQuietLogging
{
    public static class NoiseQuietLoggingWriteActionIds
    {
        public static readonly string Action = @"NoiseQuietLoggingWriteAction";
    }
}
