/*
 * Copies both strings from WriteProgramActionIds, so the unrestricted write's ids are also the
 * same as the restricted write's.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class UnrestrictedWriteProgramActionIds
	{
		internal static readonly string Action = WriteProgramActionIds.Action;
		public static readonly string ProgramIndexToWrite = WriteProgramActionIds.ProgramIndexToWrite;
	}
}
