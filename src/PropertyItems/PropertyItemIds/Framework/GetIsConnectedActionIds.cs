/*
 * Ids for the connection-state query action and its IsConnected output.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class GetIsConnectedActionIds
	{
		public static readonly string Action = "GetIsConnectedAction";

		public static class Out
		{
			public static readonly string IsConnected = "IsConnected";
		}
	}
}
