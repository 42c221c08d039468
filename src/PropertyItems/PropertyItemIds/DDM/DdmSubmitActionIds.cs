/*
 * Holds the id string naming the internal DDM submit action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM
{
	internal static class DdmSubmitActionIds
	{
		internal static readonly string Action = "DdmSubmitAction";
	}
}
