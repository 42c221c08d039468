/*
 * Holds the id string naming the internal fitting table read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class ReadFittingTableActionIds
	{
		internal static readonly string Action = "ReadFittingTableAction";
	}
}
