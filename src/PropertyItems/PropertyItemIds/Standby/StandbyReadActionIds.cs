/*
 * Supplies the fixed string key for the standby read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Standby
{
    public static class StandbyReadActionIds
    {
        public static readonly string Action = @"StandbyReadAction";
    }
}
