/*
 * Supplies the fixed string key that names the clear-history action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
    public static class ClearHistoryActionIds
    {
        public static readonly string Action = @"ClearHistoryAction";
    }
}
