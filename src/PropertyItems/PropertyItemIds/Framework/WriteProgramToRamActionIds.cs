/*
 * Ids for the program-to-RAM write action. Its index input copies
 * WriteProgramActionIds.ProgramIndexToWrite.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class WriteProgramToRamActionIds
	{
		public static readonly string Action = "WriteProgramToRamAction";

		public static readonly string ProgramIndexToWrite = WriteProgramActionIds.ProgramIndexToWrite;
	}
}
