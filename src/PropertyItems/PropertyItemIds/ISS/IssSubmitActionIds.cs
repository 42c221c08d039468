/*
 * Internal key for the ISS submit action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ISS
{
    internal static class IssSubmitActionIds
    {
        internal static readonly string Action = @"IssSubmitAction";
    }
}
