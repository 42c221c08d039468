/*
 * Holds string identifiers for the WNR and WDRC modules, their property items and their actions,
 * as static readonly fields grouped one class per module or action; a second namespace block below
 * carries the WDRC groups. Because the fields are static readonly rather than const, callers read
 * each value at run time instead of compiling it in.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR
{
	public static class WnrAdvancedPropertyItemIds
	{
		/// <summary>
		/// Enabled and the two dual-mic identifiers here carry the same text as in
		/// WnrPropertyItemIds; only the module identifier differs between the two groups.
		/// </summary>
		public static readonly string WnrAdvancedModule = "WnrAdvancedModule";
		public static readonly string Enabled = "Enabled";
		public static readonly string DualMicModeEnabled = "DualMicModeEnabled";
		public static readonly string DualMicDetectionChiSquaredThreshold = "DualMicDetectionChiSquaredThreshold";
		public static readonly string DualMicDetectionThreshold_dBSPL = "DualMicDetectionThreshold_dBSPL";
		public static readonly string SuppressionTimeConstant_ms = "SuppressionTimeConstant_ms";
		public static readonly string NumberOfLowFrequencySuppressionBins = "NumberOfLowFrequencySuppressionBins";
		public static readonly string SingleMicDetectionThresholds_dBSPL = "SingleMicDetectionThresholds_dBSPL";
		public static readonly string LowFrequencyCompressionRatio = "LowFrequencyCompressionRatio";
		public static readonly string HighFrequencyCompressionRatio = "HighFrequencyCompressionRatio";
		public static readonly string CompressionKneePoints_dBSPL = "CompressionKneePoints_dBSPL";
	}

	public static class WnrAdvancedSetValuesToPresetActionIds
	{
		public static readonly string Action = "WnrAdvancedSetValuesToPresetAction";
		/// <summary>
		/// SuppressionStrength has the same text as the WNR property identifier of that name.
		/// </summary>
		public static readonly string SuppressionStrength = "SuppressionStrength";
		public static readonly string ProgramIndexToSet = "ProgramIndexToSet";
	}

	public static class WnrPropertyItemIds
	{
		public static readonly string WnrModule = "WnrModule";
		public static readonly string Enabled = "Enabled";
		public static readonly string SuppressionStrength = "SuppressionStrength";
		public static readonly string DualMicModeEnabled = "DualMicModeEnabled";
		public static readonly string DualMicDetectionChiSquaredThreshold = "DualMicDetectionChiSquaredThreshold";
		public static readonly string DualMicDetectionThreshold_dBSPL = "DualMicDetectionThreshold_dBSPL";
	}

	internal static class WnrRecordDataActionIds
	{
		internal static readonly string Action = "WnrRecordDataAction";
	}

	internal static class WnrSubmitActionIds
	{
		internal static readonly string Action = "WnrSubmitAction";
	}
}

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
	/// <summary>
	/// Internal, like the two WNR action groups above, so these action identifiers are visible only
	/// inside this assembly, unlike the public groups.
	/// </summary>
	internal static class WdrcAfterSetRecordDataActionIds
	{
		internal static readonly string Action = "WdrcAfterSetRecordDataAction";
	}

	public static class WdrcGetBin2ccCouplerGainsActionIds
	{
		public static readonly string Action = "WdrcGetBin2ccCouplerGainsAction";
		public static readonly string ProgramIndexToUse = "ProgramIndexToUse";

		/// <summary>
		/// Keeps Bin2ccCouplerGains_dB in its own nested scope, separate from the action's other
		/// identifiers; the bin-inputs action below uses the same nesting.
		/// </summary>
		public static class Out
		{
			public static readonly string Bin2ccCouplerGains_dB = "Bin2ccCouplerGains_dB";
		}
	}

	public static class WdrcGetBinInputsActionIds
	{
		public static readonly string Action = "WdrcGetBinInputsAction";
		public static readonly string ProgramIndexToUse = "ProgramIndexToUse";

		public static class Out
		{
			public static readonly string BinInputLevels_dBSPL = "BinInputLevels_dBSPL";
		}
	}
}
