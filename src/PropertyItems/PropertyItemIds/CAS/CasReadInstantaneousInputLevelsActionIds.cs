/*
 * Ids for the CAS instantaneous input levels read action, its program index input and its output.
 * The input string is the same as the one in CasReadGainsActionIds.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasReadInstantaneousInputLevelsActionIds
	{
		public static readonly string Action = "CasReadInstantaneousInputLevelsAction";

        public static readonly string ProgramIndexToGetInputModeDataFrom = "ProgramIndexToGetInputModeDataFrom";

        public static class Out
		{
			public static readonly string InstantaneousInputLevels_dB = "InstantaneousInputLevels_dB";
		}
	}
}
