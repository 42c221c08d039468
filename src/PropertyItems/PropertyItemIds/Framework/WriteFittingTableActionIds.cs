/*
 * Holds the id string naming the internal fitting table write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class WriteFittingTableActionIds
	{
		internal static readonly string Action = "WriteFittingTableAction";
	}
}
