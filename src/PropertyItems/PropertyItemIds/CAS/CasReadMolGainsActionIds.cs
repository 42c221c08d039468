/*
 * Ids for the CAS MOL gains read action and its MolGains_dB output.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasReadMolGainsActionIds
	{
		public static readonly string Action = "CasReadMolGainsAction";

		public static class Out
		{
			public static readonly string MolGains_dB = "MolGains_dB";
		}
	}
}
