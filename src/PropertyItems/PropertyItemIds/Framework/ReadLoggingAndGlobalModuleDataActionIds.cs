/*
 * Holds the id string naming the logging and global module data read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class ReadLoggingAndGlobalModuleDataActionIds
	{
		public static readonly string Action = "ReadLoggingAndGlobalModuleDataAction";
	}
}
