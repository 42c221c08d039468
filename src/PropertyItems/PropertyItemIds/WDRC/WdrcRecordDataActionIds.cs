/*
 * Internal key for the WDRC record-data action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    internal static class WdrcRecordDataActionIds
    {
        internal static readonly string Action = @"WdrcRecordDataAction";
    }
}
