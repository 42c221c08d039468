/*
 * Supplies the fixed string key for the rocker switch write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RockerSwitch
{
    public static class RockerSwitchWriteActionIds
    {
        public static readonly string Action = @"RockerSwitchWriteAction";
    }
}
