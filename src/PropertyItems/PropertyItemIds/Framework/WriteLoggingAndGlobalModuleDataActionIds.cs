/*
 * Holds the id string naming the logging and global module data write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class WriteLoggingAndGlobalModuleDataActionIds
	{
		public static readonly string Action = "WriteLoggingAndGlobalModuleDataAction";
	}
}
