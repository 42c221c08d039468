/*
 * Holds the id string naming the internal CAS record-data action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	internal static class CasRecordDataActionIds
	{
		internal static readonly string Action = "CasRecordDataAction";
	}
}
