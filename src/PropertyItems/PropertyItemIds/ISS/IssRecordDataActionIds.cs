/*
 * Internal key for the ISS record-data action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ISS
{
    internal static class IssRecordDataActionIds
    {
        internal static readonly string Action = @"IssRecordDataAction";
    }
}
