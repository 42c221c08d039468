/*
 * Holds the voice prompts write action key, an event-name key reusing the shared EventName text,
 * and the VoicePromptSamples key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsWriteActionIds
    {
        public static readonly string Action = @"VoicePromptsWriteAction";

        public static readonly string EventNameToWrite = VoicePromptsCommonActionIds.EventName;
        public static readonly string VoicePromptSamples = @"VoicePromptSamples";
    }
}
