/*
 * Ids for the CAS gains read action, the program index input it reads input mode data from, and
 * its Gains_dB output.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasReadGainsActionIds
	{
		public static readonly string Action = "CasReadGainsAction";

		public static readonly string ProgramIndexToGetInputModeDataFrom = "ProgramIndexToGetInputModeDataFrom";

		public static class Out
		{
			public static readonly string Gains_dB = "Gains_dB";
		}
	}
}
