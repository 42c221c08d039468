/*
 * Holds the id string naming the internal startup delay write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class WriteStartupDelayActionIds
	{
		public static readonly string Action = "WriteStartupDelayAction";
	}
}
