/*
 * Internal key for the MCE submit action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCE
{
    internal static class MceSubmitActionIds
    {
        internal static readonly string Action = @"MceSubmitAction";
    }
}
