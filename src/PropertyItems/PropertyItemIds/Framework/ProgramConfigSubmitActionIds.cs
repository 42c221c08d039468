/*
 * Holds the id string naming the internal program config submit action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class ProgramConfigSubmitActionIds
	{
		internal static readonly string Action = "ProgramConfigSubmitAction";
	}
}
