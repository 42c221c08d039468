/*
 * Holds the id string naming the BLE module state write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.BleUtilities
{
	public static class WriteBleModuleStateActionIds
	{
		public static readonly string Action = "WriteBleModuleStateAction";
	}
}
