/*
 * Supplies the fixed string key for the usage logging write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging
{
    public static class UsageLoggingWriteActionIds
    {
        public static readonly string Action = @"UsageLoggingWriteAction";
    }
}
