/*
 * Supplies the fixed string key for the omni/directional logging read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.OmniDirectionalLogging
{
    public static class OmniDirectionalLoggingReadActionIds
    {
        public static readonly string Action = @"OmniDirectionalLoggingReadAction";
    }
}
