/*
 * Ids for the internal input mode id read action and its InputModeId output.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class GetInputModeIdActionIds
	{
		internal static readonly string Action = "GetInputModeIdAction";

		internal static class Out
		{
			internal static readonly string InputModeId = "InputModeId";
		}
	}
}
