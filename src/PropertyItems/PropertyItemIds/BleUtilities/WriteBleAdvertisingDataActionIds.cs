/*
 * Ids for the BLE advertising data write action and the item holding the data to write.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.BleUtilities
{
	public static class WriteBleAdvertisingDataActionIds
	{
		public static readonly string Action = "WriteBleAdvertisingDataAction";
		public static readonly string AdvertisingDataToWrite = "AdvertisingDataToWrite";
	}
}
