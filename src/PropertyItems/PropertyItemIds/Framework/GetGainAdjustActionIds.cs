/*
 * Ids for the internal gain adjust read action and its GainAdjusts_dB output.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class GetGainAdjustActionIds
	{
		internal static readonly string Action = "GetGainAdjustAction";

		internal static class Out
		{
			internal static readonly string GainAdjusts_dB = "GainAdjusts_dB";
		}
	}
}
