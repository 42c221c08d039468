/*
 * Holds the id string naming the internal firmware read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	internal static class ReadFirmwareActionIds
	{
		internal static readonly string Action = "ReadFirmwareAction";
	}
}
