/*
 * Ids for the program config module group: the beep level and frequency, the volume minimum and
 * maximum, and the flat battery beep level and frequency. Levels are in dB and frequencies in Hz,
 * and both suffixes are part of the id strings.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class ProgramConfigPropertyItemIds
	{
		public static readonly string ProgramConfigModule = "ProgramConfigModule";

		public static readonly string BeepLevel_dB                              = "BeepLevel_dB";
		public static readonly string BeepFrequency_Hz                          = "BeepFrequency_Hz";
		public static readonly string VolumeMin_dB                              = "VolumeMin_dB";
		public static readonly string VolumeMax_dB                              = "VolumeMax_dB";
		public static readonly string FlatBatteryBeepLevel_dB                   = "FlatBatteryBeepLevel_dB";
		public static readonly string FlatBatteryBeepFrequency_Hz               = "FlatBatteryBeepFrequency_Hz";
	}
}
