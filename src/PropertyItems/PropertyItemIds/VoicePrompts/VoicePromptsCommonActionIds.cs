/*
 * Holds the internal EventName key reused by several VoicePrompts action classes.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    internal static class VoicePromptsCommonActionIds
    {
        public static readonly string EventName = @"EventName";
    }
}
