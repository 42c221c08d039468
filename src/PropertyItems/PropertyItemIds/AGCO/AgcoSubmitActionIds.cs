/*
 * Holds the id string naming the internal AGCO submit action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AGCO
{
	internal static class AgcoSubmitActionIds
	{
		internal static readonly string Action = "AgcoSubmitAction";
	}
}
