/*
 * Holds the id string naming the notification request action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.BleUtilities
{
	public static class RequestNotificationActionIds
	{
		public static readonly string Action = "RequestNotificationAction";
	}
}
