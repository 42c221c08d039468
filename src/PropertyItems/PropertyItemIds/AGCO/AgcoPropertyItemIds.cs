/*
 * Ids for the AGCO module group and its four items. Unit suffixes such as _dBFS and _ms are part
 * of the strings.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AGCO
{
	public static class AgcoPropertyItemIds
	{
		public static readonly string AgcoModule = "AgcoModule";
		public static readonly string Enabled             = "Enabled";
		public static readonly string Threshold_dBFS      = "Threshold_dBFS";
		public static readonly string AttackTimeConstant_ms = "AttackTimeConstant_ms";
		public static readonly string ReleaseTimeConstant_ms = "ReleaseTimeConstant_ms";
	}
}
