/*
 * Supplies the fixed string key for the omni/directional logging write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.OmniDirectionalLogging
{
    public static class OmniDirectionalLoggingWriteActionIds
    {
        public static readonly string Action = @"OmniDirectionalLoggingWriteAction";
    }
}
