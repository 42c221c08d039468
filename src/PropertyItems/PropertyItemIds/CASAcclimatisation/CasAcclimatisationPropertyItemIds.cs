/*
 * Ids for the CAS acclimatisation module group and its items. These are the enable and freeze
 * flags, the total duration and remaining time in seconds, and the initial gain deltas in dB for
 * low, medium and high frequency channels. The Enabled string is the same as the Enabled strings
 * in other modules' id classes.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CASAcclimatisation
{
	public static class CasAcclimatisationPropertyItemIds
	{
		public static readonly string CasAcclimatisationModule                        = "CasAcclimatisationModule";
		public static readonly string Enabled                                         = "Enabled";
		public static readonly string FreezeAcclimatisation                           = "FreezeAcclimatisation";
		public static readonly string TotalDuration_s                                 = "TotalDuration_s";
		public static readonly string RemainingTime_s                                 = "RemainingTime_s";
		public static readonly string LowFrequencyChannelsInitialGainDelta_dB         = "LowFrequencyChannelsInitialGainDelta_dB";
		public static readonly string MediumFrequencyChannelsInitialGainDelta_dB      = "MediumFrequencyChannelsInitialGainDelta_dB";
		public static readonly string HighFrequencyChannelsInitialGainDelta_dB        = "HighFrequencyChannelsInitialGainDelta_dB";
	}
}
