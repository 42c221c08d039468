/*
 * Ids for the DDM module group and its items. These are the omni threshold, the open-ear mode flag
 * and cutoff, the mode, the fixed polar pattern, the compensating filter cutoff and the adaption
 * filter time constant. The mode id string is DdmMode, unlike the plain Mode used by the AFS and
 * DFBC id classes.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM
{
	public static class DdmPropertyItemIds
	{
		public static readonly string DdmModule = "DdmModule";
		public static readonly string OmniThreshold_dBSPL = "OmniThreshold_dBSPL";
		public static readonly string OpenEarModeEnabled = "OpenEarModeEnabled";
		public static readonly string OpenEarModeCutoffFrequency_Hz = "OpenEarModeCutoffFrequency_Hz";
		public static readonly string DdmMode = "DdmMode";
		public static readonly string FixedPolarPattern = "FixedPolarPattern";
		public static readonly string CompensatingFilterCutoffFrequency_Hz = "CompensatingFilterCutoffFrequency_Hz";
		public static readonly string AdaptionFilterTimeConstant_ms = "AdaptionFilterTimeConstant_ms";
        //Option to disable omni mode in case of fixed pattern mode
        public static readonly string OmniThresholdAppliesToFixedDirectionalMic = "OmniThresholdAppliesToFixedDirectionalMic";
    }
}
