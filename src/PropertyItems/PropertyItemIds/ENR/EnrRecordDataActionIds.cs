/*
 * Holds the id string naming the internal ENR record-data action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR
{
	internal static class EnrRecordDataActionIds
	{
		internal static readonly string Action = "EnrRecordDataAction";
	}
}
