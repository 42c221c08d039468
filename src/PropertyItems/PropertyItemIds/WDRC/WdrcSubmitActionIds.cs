/*
 * Internal key for the WDRC submit action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    internal static class WdrcSubmitActionIds
    {
        internal static readonly string Action = @"WdrcSubmitAction";
    }
}
