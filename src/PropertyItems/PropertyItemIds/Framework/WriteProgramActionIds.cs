/*
 * Ids for the program write action and its ProgramIndexToWrite input, which other write action id
 * classes copy.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class WriteProgramActionIds
	{
		public static readonly string Action = "WriteProgramAction";

		public static readonly string ProgramIndexToWrite = "ProgramIndexToWrite";
	}
}
