/*
 * Subcommand codes for BLE utility requests, numbered 0x00 to 0x04.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.BleUtilities
{
    internal enum Subcommand
    {
        WriteState          = 0x00,
        ReadState           = 0x01,
        RequestNotification = 0x02,
        WriteAdvertisingData= 0x03,
        RequestReboot       = 0x04,
    }
}
