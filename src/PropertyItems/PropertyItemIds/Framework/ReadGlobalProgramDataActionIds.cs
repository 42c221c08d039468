/*
 * Ids for the global program data read action and its EnabledProgramIndices output.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class ReadGlobalProgramDataActionIds
	{
		public static readonly string Action = "ReadGlobalProgramDataAction";

		public static class Out
		{
			public static readonly string EnabledProgramIndices = "EnabledProgramIndices";
		}
	}
}
