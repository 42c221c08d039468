/*
 * Holds the MFI read action key and, in the nested Out class, the BluetoothPlatformFirmwareVersion
 * key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI
{
    public static class MfiReadActionIds
    {
        public static readonly string Action = @"MfiReadAction";

        public static class Out
        {
            public static readonly string BluetoothPlatformFirmwareVersion = @"BluetoothPlatformFirmwareVersion";
        }
    }
}
