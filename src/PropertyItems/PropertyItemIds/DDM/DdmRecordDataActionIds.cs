/*
 * Holds the id string naming the internal DDM record-data action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM
{
	internal static class DdmRecordDataActionIds
	{
		internal static readonly string Action = "DdmRecordDataAction";
	}
}
