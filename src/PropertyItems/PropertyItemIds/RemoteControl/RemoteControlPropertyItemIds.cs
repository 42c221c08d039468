/*
 * Holds the single string key for the remote control module.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RemoteControl
{
    public static class RemoteControlPropertyItemIds
    {
        public static readonly string RemoteControlModule = @"RemoteControlModule";
    }
}
