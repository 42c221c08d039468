/*
 * Ids for the DFBC module group: the enable flag, the mode, the slow-mode adaptation exponent and
 * the fast-mode exponent limit.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DFBC
{
	public static class DfbcPropertyItemIds
	{
		public static readonly string DfbcModule           = "DfbcModule";
		public static readonly string Enabled              = "Enabled";
		public static readonly string Mode                 = "Mode";

		public static readonly string SlowModeAdaptationExponent         = "SlowModeAdaptationExponent";
		public static readonly string FastModeAdaptationExponentLimit    = "FastModeAdaptationExponentLimit";
	}
}
