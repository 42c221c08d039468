/*
 * Holds the voice prompts play action key. EventNameToPlay reuses the shared EventName key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsPlayActionIds
    {
        public static readonly string Action = @"VoicePromptsPlayAction";

        public static readonly string EventNameToPlay = VoicePromptsCommonActionIds.EventName;
    }
}
