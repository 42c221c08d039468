/*
 * Supplies the fixed string key for the PowerIn read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.PowerIn
{
    public static class PowerInReadActionIds
    {
        public static readonly string Action = @"PowerInReadAction";
    }
}
