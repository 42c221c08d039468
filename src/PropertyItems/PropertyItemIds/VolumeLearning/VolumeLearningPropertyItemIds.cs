/*
 * Holds the string keys for the volume learning module and its items, one static readonly field
 * each. Enabled has the same text as other modules' Enabled keys.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning
{
    public static class VolumeLearningPropertyItemIds
    {
        public static readonly string VolumeLearningModule = @"VolumeLearningModule";
        public static readonly string Enabled = @"Enabled";
        /// <summary>
        /// Programs is a plain key string, and this class does not describe the shape of the value
        /// stored under it.
        /// </summary>
        public static readonly string Programs = @"Programs";
        public static readonly string TimeConstant_mins= @"TimeConstant_mins";
        public static readonly string PercentOfMinimumVolume = @"PercentOfMinimumVolume";
        public static readonly string PercentOfMaximumVolume = @"PercentOfMaximumVolume";
        public static readonly string LearnedVolume_dB = @"LearnedVolume_dB";
    }
}
