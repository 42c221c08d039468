/*
 * Internal key for the MCE record-data action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCE
{
    internal static class MceRecordDataActionIds
	{
        internal static readonly string Action = @"MceRecordDataAction";
    }
}
