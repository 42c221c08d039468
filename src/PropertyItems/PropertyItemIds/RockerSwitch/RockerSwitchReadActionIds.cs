/*
 * Supplies the fixed string key for the rocker switch read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RockerSwitch
{
    public static class RockerSwitchReadActionIds
    {
        public static readonly string Action = @"RockerSwitchReadAction";
    }
}
