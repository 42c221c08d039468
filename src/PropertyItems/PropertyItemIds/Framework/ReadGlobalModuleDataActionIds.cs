/*
 * Holds the id string naming the global module data read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class ReadGlobalModuleDataActionIds
	{
		public static readonly string Action = "ReadGlobalModuleDataAction";
	}
}
