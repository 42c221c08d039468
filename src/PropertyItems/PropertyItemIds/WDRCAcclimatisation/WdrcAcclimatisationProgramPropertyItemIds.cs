/*
 * Holds the string keys for the per-program WDRC acclimatisation module and its items. Enabled has
 * the same text as the Enabled key in the acclimatisation logging class, though they are separate
 * fields.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation
{
    public static class WdrcAcclimatisationProgramPropertyItemIds
    {
        public static readonly string WdrcAcclimatisationModule = @"WdrcAcclimatisationModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string FixedModeEnabled = @"FixedModeEnabled";
        public static readonly string FixedModePercentLevel = @"FixedModePercentLevel";
        /// <summary>
        /// CompressionRatioToAcclimatise, MaxBinGainDeltas_dB and CompressionRatioDeltas are three
        /// independent keys, and the _dB tail is part of the text.
        /// </summary>
        public static readonly string CompressionRatioToAcclimatise = @"CompressionRatioToAcclimatise";
        public static readonly string MaxBinGainDeltas_dB = @"MaxBinGainDeltas_dB";
        public static readonly string CompressionRatioDeltas = @"CompressionRatioDeltas";
    }
}
