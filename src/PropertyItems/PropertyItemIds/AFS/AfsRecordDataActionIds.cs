/*
 * Holds the id string naming the internal AFS record-data action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS
{
	internal static class AfsRecordDataActionIds
	{
		internal static readonly string Action = "AfsRecordDataAction";
	}
}
