/*
 * Supplies the fixed string key for the voice prompts write-input-inject action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsWriteInputInjectActionIds
    {
        public static readonly string Action = @"VoicePromptsWriteInputInjectAction";
    }
}
