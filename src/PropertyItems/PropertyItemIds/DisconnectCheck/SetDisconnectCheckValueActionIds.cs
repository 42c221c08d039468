/*
 * Ids for the action that sets the disconnect check value. Its input string is the same as
 * GetDisconnectCheckValueActionIds.Out.DisconnectCheckValue.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DisconnectCheck
{
	public static class SetDisconnectCheckValueActionIds
	{
		public static readonly string Action = "SetDisconnectCheckValueAction";

		public static readonly string DisconnectCheckValue = "DisconnectCheckValue";
	}
}
