/*
 * Holds the id string naming the internal input modules gain adjust action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class InputModulesGainAdjustActionIds
	{
		internal static readonly string Action = "InputModulesGainAdjustAction";
	}
}
