/*
 * Internal key for the MCNS submit action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCNS
{
    internal static class McnsSubmitActionIds
    {
        internal static readonly string Action = @"McnsSubmitAction";
    }
}
