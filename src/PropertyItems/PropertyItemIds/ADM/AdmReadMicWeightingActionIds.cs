/*
 * Ids for the ADM mic weighting read action and its MicWeighting output item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ADM
{
	public static class AdmReadMicWeightingActionIds
	{
		public static readonly string Action = "AdmReadMicWeightingAction";

		public static class Out
		{
			public static readonly string MicWeighting = "MicWeighting";
		}
	}
}
