/*
 * Supplies the fixed string key for the voice prompts read-input-inject action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsReadInputInjectActionIds
    {
        public static readonly string Action = @"VoicePromptsReadInputInjectAction";
    }
}
