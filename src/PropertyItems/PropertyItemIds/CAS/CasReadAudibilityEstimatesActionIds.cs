/*
 * Ids for the CAS audibility estimates read action and its AudibilityEstimates_dB output item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasReadAudibilityEstimatesActionIds
	{
		public static readonly string Action = "CasReadAudibilityEstimatesAction";

		public static class Out
		{
			public static readonly string AudibilityEstimates_dB = "AudibilityEstimates_dB";
		}
	}
}
