/*
 * Holds the id string naming the global module data write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class WriteGlobalModuleDataActionIds
	{
		public static readonly string Action = "WriteGlobalModuleDataAction";
	}
}
