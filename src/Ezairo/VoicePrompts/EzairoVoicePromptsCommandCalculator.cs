/*
 * Builds integer command words for voice-prompt operations. Each one ORs the fixed base value with
 * a subcommand code shifted to bit 12 and, for operations on one event, an event id shifted to bit
 * 16. Bits 12 to 19 of the base are zero, so for event ids below 16 each field lands in clear
 * bits. Every getter is stateless and independent of the others.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal static class EzairoVoicePromptsCommandCalculator
    {
        private const int BaseCommand = 0x800352;

        private const int SubCommandStartBit = 12;
        private const int EventIdStartBit = 16;

        private const int WritePromptFirstBlockSubcommand = 0;
        private const int WritePromptNextBlockSubcommand = 1;
        private const int ReadPromptHeaderSubcommand = 2;
        private const int ReadInfoSubcommand = 3;
        private const int ClearPromptSubcommand = 4;
        private const int PlayPromptSubcommand = 5;
        private const int ReadInputInjectSubcommand = 6;
        private const int WriteInputInjectSubcommand = 7;

        /// <summary>
        /// The first-block subcommand is zero, so only the event id is merged in. For example,
        /// eventId 2 gives 0x800352 | 0x20000 = 0x820352.
        /// </summary>
        public static int GetWriteFirstBlockCommand(int eventId)
        {
            return BaseCommand | (eventId << EventIdStartBit);
        }

        public static int GetWriteNextBlockCommand()
        {
            // Next-block, read-info and the input-inject commands carry no event id, so bits 16
            // and up come only from the base.
            return BaseCommand | (WritePromptNextBlockSubcommand << SubCommandStartBit);
        }

        public static int GetReadPromptHeaderCommand(int eventId)
        {
            return BaseCommand | (ReadPromptHeaderSubcommand << SubCommandStartBit) | (eventId << EventIdStartBit);
        }

        public static int GetReadInfoCommand()
        {
            return BaseCommand | (ReadInfoSubcommand << SubCommandStartBit);
        }

        public static int GetClearPromptCommand(int eventId)
        {
            return BaseCommand | (ClearPromptSubcommand << SubCommandStartBit) | (eventId << EventIdStartBit);
        }

        public static int GetPlayPromptCommand(int eventId)
        {
            // Example: eventId 3 gives 0x800352 | 0x5000 | 0x30000 = 0x835352.
            return BaseCommand | (PlayPromptSubcommand << SubCommandStartBit) | (eventId << EventIdStartBit);
        }

        public static int GetReadInputInjectCommand()
        {
            return BaseCommand | (ReadInputInjectSubcommand << SubCommandStartBit);
        }

        public static int GetWriteInputInjectCommand()
        {
            return BaseCommand | (WriteInputInjectSubcommand << SubCommandStartBit);
        }
    }
}
