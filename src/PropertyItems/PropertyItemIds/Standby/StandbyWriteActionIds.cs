/*
 * Supplies the fixed string key for the standby write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Standby
{
    public static class StandbyWriteActionIds
    {
        public static readonly string Action = @"StandbyWriteAction";
    }
}
