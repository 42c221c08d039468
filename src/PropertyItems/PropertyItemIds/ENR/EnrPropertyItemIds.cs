/*
 * Ids for the ENR module group and its items. These are the noise hold, falling and normal
 * smoothing factors, the speech adaptive and non-adaptive smoothing factors, the active channel
 * count and channel list, the maximum attenuation, the SNR, noise and upper noise thresholds, the
 * expansion transition and noise reduction ratios, and the start bin.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR
{
	public static class EnrPropertyItemIds
	{
		public static readonly string EnrModule                                      = "EnrModule";
		public static readonly string Enabled                                        = "Enabled";
		public static readonly string NoiseHoldSmoothingFactor                       = "NoiseHoldSmoothingFactor";
		public static readonly string NoiseFallingSmoothingFactor                    = "NoiseFallingSmoothingFactor";
		public static readonly string NoiseNormalSmoothingFactor                     = "NoiseNormalSmoothingFactor";
		public static readonly string SpeechNonAdaptiveSmoothingFactor               = "SpeechNonAdaptiveSmoothingFactor";
		/// <summary>
		/// NumberOfActiveChannels, Channels, SnrThreshold_dB and StartBin have the same string
		/// values as their CasPropertyItemIds counterparts.
		/// </summary>
		public static readonly string NumberOfActiveChannels                         = "NumberOfActiveChannels";
		public static readonly string Channels                                       = "Channels";
		public static readonly string MaxAttenuation_dB                              = "MaxAttenuation_dB";
		public static readonly string SnrThreshold_dB                                = "SnrThreshold_dB";
		public static readonly string NoiseThreshold_dBSPL                           = "NoiseThreshold_dBSPL";
		public static readonly string UpperNoiseThreshold_dBSPL                      = "UpperNoiseThreshold_dBSPL";
		public static readonly string ExpansionTransitionRatio                       = "ExpansionTransitionRatio";
		public static readonly string NoiseReductionRatio_dB_Per_dBSPL               = "NoiseReductionRatio_dB_Per_dBSPL";
		public static readonly string SpeechAdaptiveSmoothingFactor                  = "SpeechAdaptiveSmoothingFactor";
		public static readonly string StartBin                                       = "StartBin";
	}
}
