/*
 * Holds the voice prompts set-enabled-state action key. EventNameToSetEnabledState reuses the
 * shared EventName key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsSetEnabledStateActionIds
    {
        public static readonly string Action = @"VoicePromptsSetEnabledStateAction";

        public static readonly string EventNameToSetEnabledState = VoicePromptsCommonActionIds.EventName;
    }
}
