/*
 * Holds the voice prompts module key, the item keys, and two builders for indexed event keys.
 * Program and Custom compute their key from an index instead of storing one field per index.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts
{
    public static class VoicePromptsPropertyItemIds
    {
        /// <summary>
        /// Appends the index in decimal, so 2 gives Program2. There is no range check, and the text
        /// matches TuneAlertsPropertyItemIds.Program.
        /// </summary>
        public static string Program(int programIndex)
        {
            return @"Program" + programIndex;
        }

        /// <summary>
        /// Uses the same pattern with a Custom prefix, so 0 gives Custom0. The index is not checked
        /// either.
        /// </summary>
        public static string Custom(int customIndex)
        {
            return @"Custom" + customIndex;
        }

        public static readonly string VoicePromptsModule = @"VoicePromptsModule";
        public static readonly string LowBatteryWarning = @"LowBatteryWarning";

        public static readonly string Enabled = @"Enabled";
        public static readonly string CustomId = @"CustomId";
        public static readonly string Volume_dB = @"Volume_dB";
        public static readonly string InjectAtInput = @"InjectAtInput";
    }
}
