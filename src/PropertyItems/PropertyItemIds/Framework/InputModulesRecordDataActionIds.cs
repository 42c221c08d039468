/*
 * Holds the id string naming the internal input modules record-data action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class InputModulesRecordDataActionIds
	{
		internal static readonly string Action = "InputModulesRecordDataAction";
	}
}
