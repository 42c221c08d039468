/*
 * Ids for the CAS property items, grouped under two module ids, AdroModule and Amplifier3Module,
 * instead of one. Unit suffixes such as _dB, _dBSPL, _dB_per_s and _Hz are part of the id strings
 * themselves, so changing a suffix changes the id. The fields are static readonly rather than
 * const, so callers read the values at run time instead of having them copied in at compile time.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS
{
	public static class CasPropertyItemIds
	{
		public static readonly string AdroModule                   = "AdroModule";
		public static readonly string Amplifier3Module             = "Amplifier3Module";
		public static readonly string AudibilityPercentile         = "AudibilityPercentile";
		public static readonly string AudibilitySlewRate_dB_per_s  = "AudibilitySlewRate_dB_per_s";
		public static readonly string AudibilityTargets_dBSPL      = "AudibilityTargets_dBSPL";
		public static readonly string ComfortPercentile            = "ComfortPercentile";
		public static readonly string ComfortSlewRate_dB_per_s     = "ComfortSlewRate_dB_per_s";
		public static readonly string ComfortTargets_dBSPL         = "ComfortTargets_dBSPL";
		public static readonly string GainSlewDown_dB_per_s        = "GainSlewDown_dB_per_s";
		public static readonly string GainSlewUp_dB_per_s          = "GainSlewUp_dB_per_s";
		public static readonly string MaximumGains_dB              = "MaximumGains_dB";
		public static readonly string MaximumOutputLimits_dBSPL    = "MaximumOutputLimits_dBSPL";
		public static readonly string MolsEnabled                  = "MolsEnabled";
		public static readonly string FixedGainEnabled             = "FixedGainEnabled";
		public static readonly string FlatGainEnabled              = "FlatGainEnabled";
		public static readonly string FlatMolEnabled               = "FlatMolEnabled";
		public static readonly string FlatGainOffsets_dB           = "FlatGainOffsets_dB";
		public static readonly string FlatGainReferenceFrequency_Hz = "FlatGainReferenceFrequency_Hz";
		public static readonly string FlatMolOffsets_dB            = "FlatMolOffsets_dB";
		public static readonly string FlatMolReferenceFrequency_Hz = "FlatMolReferenceFrequency_Hz";
		public static readonly string MinGainEnabled               = "MinGainEnabled";
		public static readonly string MinGains_dB                  = "MinGains_dB";
		/// <summary>
		/// The string for AdaptionTime_s is spelled Adaption, as the field name is, so a search for
		/// Adaptation will not find it.
		/// </summary>
		public static readonly string AdaptiveEnabled              = "AdaptiveEnabled";
		public static readonly string AdaptionTime_s               = "AdaptionTime_s";
		public static readonly string AudibilityTargetDeltas_dB    = "AudibilityTargetDeltas_dB";
		public static readonly string ComfortTargetDeltas_dB       = "ComfortTargetDeltas_dB";
		public static readonly string MaximumGainDeltas_dB         = "MaximumGainDeltas_dB";
		public static readonly string MaximumOutputLimitDeltas_dB  = "MaximumOutputLimitDeltas_dB";
		public static readonly string SnrThreshold_dB              = "SnrThreshold_dB";
		public static readonly string WapNoiseLevelThresholdsByChannelEndFrequencyHz_dBSPL = "WapNoiseLevelThresholdsByChannelEndFrequencyHz_dBSPL";
		public static readonly string LoudDetectSlewDown_dB_per_s           = "LoudDetectSlewDown_dB_per_s";
		public static readonly string LoudDetectSlewUp_dB_per_s             = "LoudDetectSlewUp_dB_per_s";
		public static readonly string LoudDetectEnabled                     = "LoudDetectEnabled";
		public static readonly string LoudDetectThresholdPercentOfChannels  = "LoudDetectThresholdPercentOfChannels";
		/// <summary>
		/// NumberOfActiveChannels, Channels and StartBin, like SnrThreshold_dB above, have the same
		/// string values as members of EnrPropertyItemIds.
		/// </summary>
		public static readonly string NumberOfActiveChannels                = "NumberOfActiveChannels";
		public static readonly string Channels                              = "Channels";
		public static readonly string StartBin                              = "StartBin";
	}
}
