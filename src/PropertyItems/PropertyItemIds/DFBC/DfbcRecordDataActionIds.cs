/*
 * Holds the id string naming the internal DFBC record-data action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DFBC
{
	internal static class DfbcRecordDataActionIds
	{
		internal static readonly string Action = "DfbcRecordDataAction";
	}
}
