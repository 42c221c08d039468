/*
 * Ids for framework-level groups and items. These are programs and program enable, the global and
 * logging module groups, the auto-switch program index and hidden flag, the startup delay,
 * calibration, and the input, mic, DAI and telecoil modules.
 * GetGlobalProgramDataAndValidProgramsActionIds.Out copies three of these values when its type is
 * initialised.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class StandardPropertyItemIds
	{
		public static readonly string Programs                  = "Programs";

		public static readonly string ProgramEnabled            = "ProgramEnabled";
		public static readonly string GlobalModules             = "GlobalModules";
		public static readonly string LoggingModules            = "LoggingModules";
		public static readonly string AutoSwitchProgramIndex    = "AutoSwitchProgramIndex";
		public static readonly string AutoSwitchProgramIsHidden = "AutoSwitchProgramIsHidden";
		public static readonly string StartupDelay_s            = "StartupDelay_s";
		public static readonly string CalibrationModule         = "CalibrationModule";

		public static readonly string InputModule               = "InputModule";

		public static readonly string FrontMicModule            = "FrontMicModule";
		public static readonly string RearMicModule             = "RearMicModule";
		public static readonly string DualMicModule             = "DualMicModule";
	    public static readonly string DaiModule                 = "DaiModule";
		public static readonly string TelecoilModule            = "TelecoilModule";

	}
}
