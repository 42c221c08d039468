/*
 * Suffix strings for the internal gain adjust and input mode name id actions.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class StandardInternalActionIds
	{
		public static readonly string GainAdjustActionSuffix    = "GainAdjustAction";
		public static readonly string InputModeNameIdActionSuffix = "InputModeNameIdAction";
	}
}
