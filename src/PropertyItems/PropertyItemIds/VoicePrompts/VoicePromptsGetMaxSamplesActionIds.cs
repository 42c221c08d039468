/*
 * Holds the voice prompts get-max-samples action key and, in the nested Out class, the
 * MaxNumberOfSamples key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsGetMaxSamplesActionIds
    {
        public static readonly string Action = @"VoicePromptsGetMaxSamplesAction";

        public static class Out
        {
            public static readonly string MaxNumberOfSamples = @"MaxNumberOfSamples";
        }
    }
}
