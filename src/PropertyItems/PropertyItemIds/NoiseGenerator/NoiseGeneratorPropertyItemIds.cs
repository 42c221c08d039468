/*
 * Holds the string keys for the noise generator module, covering its level, its filter responses
 * and its custom filter taps. Every field is a static readonly string set at run time.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseGenerator
{
    public static class NoiseGeneratorPropertyItemIds
    {
        public static readonly string NoiseGeneratorModule = @"NoiseGeneratorModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string ExternalAudioMuted = @"ExternalAudioMuted";
        public static readonly string Level_dBSPL = @"Level_dBSPL";

        /// <summary>
        /// FilterResponse and FilterResponse2 are distinct keys, and the 2 is part of the text.
        /// </summary>
        public static readonly string FilterResponse = @"FilterResponse";
        public static readonly string FilterResponse2 = @"FilterResponse2";

        /// <summary>
        /// CustomFilterTaps2 pairs with CustomFilterTaps in the same way.
        /// </summary>
        public static readonly string CustomFilterTaps = @"CustomFilterTaps";
        public static readonly string CustomFilterTaps2 = @"CustomFilterTaps2"; 

        /// <summary>
        /// These five single-tap keys are separate strings, independent of the CustomFilterTaps
        /// keys above.
        /// </summary>
        public static readonly string CustomFilterTapA1 = @"CustomFilterTapA1";
        public static readonly string CustomFilterTapA2 = @"CustomFilterTapA2";
        public static readonly string CustomFilterTapB0 = @"CustomFilterTapB0";
        public static readonly string CustomFilterTapB1 = @"CustomFilterTapB1";
        public static readonly string CustomFilterTapB2 = @"CustomFilterTapB2";
    }
}
