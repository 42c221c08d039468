/*
 * Holds the string keys for the WDRC module in four groups separated by blank lines: module-wide
 * items, channel items, knee-point keys, and knee-point settings. Every field is a static readonly
 * string set at run time, and several texts are shared with other module classes.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC
{
    public static class WdrcPropertyItemIds
    {
        public static readonly string WdrcModule = @"WdrcModule";
        /// <summary>
        /// The module-wide keys cover bin gains, active channel and knee-point counts, and the
        /// output limiting switch.
        /// </summary>
        public static readonly string BinGains = @"BinGains";
        public static readonly string NumberOfActiveChannels = @"NumberOfActiveChannels";
        public static readonly string NumberOfActiveKneePointsPerChannel = @"NumberOfActiveKneePointsPerChannel";
        public static readonly string OutputLimitingEnabled = @"OutputLimitingEnabled";

        /// <summary>
        /// Channels and StartBin have the same text as keys in the MCNS and PowerIn classes, and
        /// the expander keys carry _ms unit tags.
        /// </summary>
        public static readonly string Channels = @"Channels";
        public static readonly string StartBin = @"StartBin";
        public static readonly string ExpanderCompressionRatio = @"ExpanderCompressionRatio";
        public static readonly string ExpanderAttack_ms = @"ExpanderAttack_ms";
        public static readonly string ExpanderRelease_ms = @"ExpanderRelease_ms";

        /// <summary>
        /// KneePoints and OutputLimitingKneePoint are two distinct keys.
        /// </summary>
        public static readonly string KneePoints = @"KneePoints";
        public static readonly string OutputLimitingKneePoint = @"OutputLimitingKneePoint";

        /// <summary>
        /// Threshold_dBSPL has the same text as the ISS threshold key. Attack_ms and Release_ms
        /// differ from the expander keys only by their missing Expander prefix.
        /// </summary>
        public static readonly string Threshold_dBSPL = @"Threshold_dBSPL";
        public static readonly string CompressionRatio = @"CompressionRatio";
        public static readonly string Attack_ms = @"Attack_ms";
        public static readonly string Release_ms = @"Release_ms";
    }
}
