/*
 * Lists the string keys for the MCADM module and its items, one static readonly field each, with
 * unit tags such as _s and _Hz forming part of the text.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM
{
    public static class McadmPropertyItemIds
    {
        public static readonly string McadmModule = @"McadmModule";
        public static readonly string McadmMode = @"McadmMode";
        public static readonly string AdaptionTimeConstant_s = @"AdaptionTimeConstant_s";
        public static readonly string CompensatingFilterCutoffFrequency_Hz = @"CompensatingFilterCutoffFrequency_Hz";
        /// <summary>
        /// The same Channels text also appears in the MCNS, PowerIn and WDRC key classes.
        /// </summary>
        public static readonly string Channels = @"Channels";
        public static readonly string FixedPolarPattern = @"FixedPolarPattern";
        public static readonly string OmniThreshold_dBSPL = @"OmniThreshold_dBSPL";
        public static readonly string OmniThresholdAppliesToFixedDirectionalMic = @"OmniThresholdAppliesToFixedDirectionalMic";
        /// <summary>
        /// Has the same text as CalibrationScheme2PropertyItemIds.MicDelay_us but is a separate
        /// field, so changing one does not change the other.
        /// </summary>
        public static readonly string MicDelay_us = @"MicDelay_us";
    }
}
