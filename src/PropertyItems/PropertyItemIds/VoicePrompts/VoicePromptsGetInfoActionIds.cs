/*
 * Holds the voice prompts get-info action key and three keys in the nested Out class.
 * Out.MaxNumberOfSamples has the same text as the key in VoicePromptsGetMaxSamplesActionIds.Out.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsGetInfoActionIds
    {
        public static readonly string Action = @"VoicePromptsGetInfoAction";

        public static class Out
        {
            public static readonly string MaxNumberOfWrittenEvents = @"MaxNumberOfWrittenEvents";
            public static readonly string WrittenEvents = @"WrittenEvents";
            public static readonly string MaxNumberOfSamples = @"MaxNumberOfSamples";
        }
    }
}
