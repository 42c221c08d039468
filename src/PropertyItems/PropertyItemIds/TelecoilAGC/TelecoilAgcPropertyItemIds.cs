/*
 * Holds the string keys for the telecoil AGC module and its items, one static readonly field each.
 * Unit tags such as _ms, _dBSPL and _dB are part of each key's text.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilAGC
{
    public static class TelecoilAgcPropertyItemIds
    {
        public static readonly string TelecoilAgcModule = @"TelecoilAgcModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string RisingLevelTimeConstant_ms = @"RisingLevelTimeConstant_ms";
        public static readonly string FallingLevelTimeConstant_ms = @"FallingLevelTimeConstant_ms";
        /// <summary>
        /// The lower and upper input threshold keys are independent strings, and this class does
        /// not relate their values.
        /// </summary>
        public static readonly string LowerInputThreshold_dBSPL = @"LowerInputThreshold_dBSPL";
        public static readonly string UpperInputThreshold_dBSPL = @"UpperInputThreshold_dBSPL";
        public static readonly string MaximumGain_dB = @"MaximumGain_dB";
    }
}
