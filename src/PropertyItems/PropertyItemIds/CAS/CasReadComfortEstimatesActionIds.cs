/*
 * Ids for the CAS comfort estimates read action and its ComfortEstimates_dB output.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasReadComfortEstimatesActionIds
	{
		public static readonly string Action = "CasReadComfortEstimatesAction";

		public static class Out
		{
			public static readonly string ComfortEstimates_dB = "ComfortEstimates_dB";
		}
	}
}
