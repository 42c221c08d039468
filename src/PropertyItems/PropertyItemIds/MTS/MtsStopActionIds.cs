/*
 * Supplies the fixed string key for the MTS stop action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MTS
{
    public static class MtsStopActionIds
    {
        public static readonly string Action = @"MtsStopAction";
    }
}
