/*
 * Ids for the program read action that also fills the program RAM history. Its input string is the
 * same as the one in ReadProgramActionIds.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class ReadProgramAndPopulateProgramRamHistoryActionIds
	{
		public static readonly string Action = "ReadProgramAndPopulateProgramRamHistoryAction";

		public static readonly string ProgramIndexToRead = "ProgramIndexToRead";
	}
}
