/*
 * Supplies the fixed string key for the PowerIn write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.PowerIn
{
    public static class PowerInWriteActionIds
    {
        public static readonly string Action = @"PowerInWriteAction";
    }
}
