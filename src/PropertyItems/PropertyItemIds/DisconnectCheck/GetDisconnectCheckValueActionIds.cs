/*
 * Ids for the action that reads the disconnect check value, and its output item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DisconnectCheck
{
	public static class GetDisconnectCheckValueActionIds
	{
		public static readonly string Action = "GetDisconnectCheckValueAction";

		public static class Out
		{
			public static readonly string DisconnectCheckValue = "DisconnectCheckValue";
		}
	}
}
