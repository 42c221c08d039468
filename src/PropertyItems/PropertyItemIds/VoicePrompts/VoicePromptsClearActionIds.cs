/*
 * Holds the voice prompts clear action key. EventNameToClear reuses the shared VoicePrompts
 * EventName key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsClearActionIds
    {
        public static readonly string Action = @"VoicePromptsClearAction";

        public static readonly string EventNameToClear = VoicePromptsCommonActionIds.EventName;
    }
}
