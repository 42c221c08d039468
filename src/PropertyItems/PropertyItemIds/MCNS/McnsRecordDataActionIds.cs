/*
 * Internal key for the MCNS record-data action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCNS
{
    internal static class McnsRecordDataActionIds
    {
        internal static readonly string Action = @"McnsRecordDataAction";
    }
}
