/*
 * Holds the voice prompts read-header action key. EventNameToRead reuses the shared EventName key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsReadHeaderActionIds
    {
        public static readonly string Action = @"VoicePromptsReadHeaderAction";

        public static readonly string EventNameToRead = VoicePromptsCommonActionIds.EventName;
    }
}
