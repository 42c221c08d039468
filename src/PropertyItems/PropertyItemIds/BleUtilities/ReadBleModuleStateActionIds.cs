/*
 * Holds the id string naming the action that reads the BLE module state.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.BleUtilities
{
	public static class ReadBleModuleStateActionIds
	{
		public static readonly string Action = "ReadBleModuleStateAction";
	}
}
