/*
 * Supplies the fixed string key for the usage logging read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging
{
    public static class UsageLoggingReadActionIds
    {
        public static readonly string Action = @"UsageLoggingReadAction";
    }
}
