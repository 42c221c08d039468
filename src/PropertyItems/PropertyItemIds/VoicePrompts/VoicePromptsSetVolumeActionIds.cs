/*
 * Holds the voice prompts set-volume action key. EventNameToSetVolume reuses the shared EventName
 * key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsSetVolumeActionIds
    {
        public static readonly string Action = @"VoicePromptsSetVolumeAction";

        public static readonly string EventNameToSetVolume = VoicePromptsCommonActionIds.EventName;
    }
}
