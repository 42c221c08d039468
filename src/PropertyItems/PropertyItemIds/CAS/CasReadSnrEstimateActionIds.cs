/*
 * Ids for the CAS SNR estimate read action and its SnrEstimate_dB output.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasReadSnrEstimateActionIds
	{
		public static readonly string Action = "CasReadSnrEstimateAction";

		public static class Out
		{
			public static readonly string SnrEstimate_dB = "SnrEstimate_dB";
		}
	}
}
