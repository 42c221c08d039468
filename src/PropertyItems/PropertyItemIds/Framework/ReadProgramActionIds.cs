/*
 * Ids for the program read action and its ProgramIndexToRead input.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class ReadProgramActionIds
	{
		public static readonly string Action = "ReadProgramAction";

		public static readonly string ProgramIndexToRead = "ProgramIndexToRead";
	}
}
