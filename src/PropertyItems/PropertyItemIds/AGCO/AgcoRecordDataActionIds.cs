/*
 * Holds the id string naming the internal AGCO record-data action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AGCO
{
	internal static class AgcoRecordDataActionIds
	{
		internal static readonly string Action = "AgcoRecordDataAction";
	}
}
