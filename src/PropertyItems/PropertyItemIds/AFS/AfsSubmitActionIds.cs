/*
 * Holds the id string naming the internal AFS submit action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS
{
	internal static class AfsSubmitActionIds
	{
		internal static readonly string Action = "AfsSubmitAction";
	}
}
