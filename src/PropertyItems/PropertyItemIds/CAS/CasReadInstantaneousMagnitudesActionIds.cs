/*
 * Ids for the CAS instantaneous magnitudes read action and its single InstantaneousMagnitudes_dB
 * output item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasReadInstantaneousMagnitudesActionIds
	{
		public static readonly string Action = "CasReadInstantaneousMagnitudesAction";

		public static class Out
		{
			public static readonly string InstantaneousMagnitudes_dB = "InstantaneousMagnitudes_dB";
		}
	}
}
