/*
 * Ids for the device config module group and its items. They cover the comms unlock key, volume
 * control and step size, single button and switch modes, program preservation and program beeps,
 * and flat and rechargeable battery checks. Unit suffixes such as _V, _ms and _dB are part of the
 * id strings, so changing a suffix changes the id.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DeviceConfig
{
	public static class DeviceConfigPropertyItemIds
	{
		public static readonly string DeviceConfigModule = "DeviceConfigModule";

		public static readonly string CommsUnlockKey                = "CommsUnlockKey";
		public static readonly string VolumeControlMode             = "VolumeControlMode";
		public static readonly string PreserveVolumeEnabled         = "PreserveVolumeEnabled";
		public static readonly string DigitalVolumeControlStepSize_dB = "DigitalVolumeControlStepSize_dB";
		public static readonly string SingleButtonMode              = "SingleButtonMode";
		public static readonly string PreserveProgramEnabled        = "PreserveProgramEnabled";
		/// <summary>
		/// The battery check ids use volts (_V) for thresholds and milliseconds (_ms) for
		/// intervals. Warning and shutdown each have their own threshold, and the warning also has
		/// its own time below threshold.
		/// </summary>
		public static readonly string BatteryCheckInterval_ms       = "BatteryCheckInterval_ms";
		public static readonly string FlatBatteryWarningThreshold_V = "FlatBatteryWarningThreshold_V";
		public static readonly string TimeBelowThresholdBeforeFlatBatteryWarning_ms = "TimeBelowThresholdBeforeFlatBatteryWarning_ms";
		public static readonly string FlatBatteryShutdownThreshold_V = "FlatBatteryShutdownThreshold_V";
		public static readonly string ProgramBeepLength_ms          = "ProgramBeepLength_ms";
		public static readonly string ProgramBeepsEnabled           = "ProgramBeepsEnabled";
		public static readonly string ProgramSingleBeepOnly         = "ProgramSingleBeepOnly";

		/// <summary>
		/// This id keeps the same naming style as the program beep ids above it, without a unit
		/// suffix.
		/// </summary>
		public static readonly string DisableAudioDuringProgramBeeps = "DisableAudioDuringProgramBeeps";

		public static readonly string VolumeBeepsEnabled            = "VolumeBeepsEnabled";
		public static readonly string SwitchMode                    = "SwitchMode";
		public static readonly string FlatBatteryBeepLength_ms      = "FlatBatteryBeepLength_ms";
		public static readonly string NumberOfFlatBatteryWarningBeeps = "NumberOfFlatBatteryWarningBeeps";
		public static readonly string NumberOfFlatBatteryShutdownBeeps = "NumberOfFlatBatteryShutdownBeeps";

		public static readonly string EzairoDioConfigurationMode = "EzairoDioConfigurationMode";
		/// <summary>
		/// The rechargeable battery warning and shutdown thresholds match the flat-battery warning
		/// and shutdown pair, and are also in volts.
		/// </summary>
		public static readonly string RechargeableBatteryWarningThreshold_V = "RechargeableBatteryWarningThreshold_V";
		public static readonly string RechargeableBatteryShutdownThreshold_V = "RechargeableBatteryShutdownThreshold_V";
	}
}
