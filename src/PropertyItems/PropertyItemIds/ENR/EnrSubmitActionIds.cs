/*
 * Holds the id string naming the internal ENR submit action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR
{
	internal static class EnrSubmitActionIds
	{
		internal static readonly string Action = "EnrSubmitAction";
	}
}
