/*
 * Ids for the BLE reboot request action and its ShouldClearBonds input.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.BleUtilities
{
	public static class RequestBleRebootActionIds
	{
		public static readonly string Action = "RequestBleRebootAction";
		public static readonly string ShouldClearBonds = "ShouldClearBonds";
	}
}
