/*
 * Holds the id string naming the mute action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class MuteActionIds
	{
		public static readonly string Action = "MuteAction";
	}
}
