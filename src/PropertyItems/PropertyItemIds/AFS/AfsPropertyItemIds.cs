/*
 * Ids for the AFS module group and its items. AfsPropertyItemFactory builds the group under
 * AfsModule, and only its version 2 group uses PhaseChangeThreshold and DetectionTimeFftWindows.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS
{
	public static class AfsPropertyItemIds
	{
		public static readonly string AfsModule = "AfsModule";
		public static readonly string Enabled = "Enabled";
		public static readonly string Mode = "Mode";
		public static readonly string HighFrequencyHz = "HighFrequencyHz";
		public static readonly string LowFrequencyHz = "LowFrequencyHz";
		public static readonly string SuppressionTime_s = "SuppressionTime_s";
		public static readonly string PhaseChangeThreshold = "PhaseChangeThreshold";
		public static readonly string DetectionTimeFftWindows = "DetectionTimeFftWindows";
	}
}
