/*
 * Holds the remote control set-volume action key and the VolumeToSet_dB key beside it.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RemoteControl
{
    public static class RemoteControlSetVolumeActionIds
    {
        public static readonly string Action = @"RemoteControlSetVolumeAction";

        public static readonly string VolumeToSet_dB = @"VolumeToSet_dB";
    }
}
