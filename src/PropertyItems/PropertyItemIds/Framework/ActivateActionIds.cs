/*
 * Supplies the fixed string key that names the activate action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
    public static class ActivateActionIds
    {
        public static readonly string Action = @"ActivateAction";
    }
}
