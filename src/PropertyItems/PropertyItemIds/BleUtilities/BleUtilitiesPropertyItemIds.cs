/*
 * Ids for the BLE utilities module group and its ModuleState item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.BleUtilities
{
	public static class BleUtilitiesPropertyItemIds
	{
		public static readonly string BleUtilitiesModule = "BleUtilitiesModule";
		public static readonly string ModuleState        = "ModuleState";
	}
}
