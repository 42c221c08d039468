/*
 * Holds the id string naming the internal merged fitting table write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class WriteMergedFittingTableActionIds
	{
		internal static readonly string Action = "WriteMergedFittingTableAction";
	}
}
