/*
 * Holds the id string naming the internal DFBC submit action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DFBC
{
	internal static class DfbcSubmitActionIds
	{
		internal static readonly string Action = "DfbcSubmitAction";
	}
}
