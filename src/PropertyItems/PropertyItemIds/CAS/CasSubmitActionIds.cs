/*
 * Holds the id string naming the internal CAS submit action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	internal static class CasSubmitActionIds
	{
		internal static readonly string Action = "CasSubmitAction";
	}
}
