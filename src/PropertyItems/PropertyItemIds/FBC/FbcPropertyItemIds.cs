/*
 * Ids for the FBC module group and its single Enabled item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.FBC
{
	public static class FbcPropertyItemIds
	{
		public static readonly string FbcModule = "FbcModule";
		public static readonly string Enabled   = "Enabled";
	}
}
