/*
 * Builds voice-prompt command numbers from the base command 319 in the low bits, a subcommand
 * shifted left by 10, and bit 0x4000 for reads. First-block writes and reads use the event id as
 * the subcommand. For example, next-block write gives 319 | (14 << 10) = 14655, and max-blocks
 * read gives 319 | 0x4000 | (15 << 10) = 32063.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptsCommandCalculator
    {
        private const int BaseCommand = 319;
        private const int WriteOperation = 0x0000;
        private const int ReadOperation = 0x4000;
        private const int SubcommandStartBitPosition = 10;

        public int GetWriteFirstBlockCommand(int eventId)
        {
            return GenerateWriteCommand(eventId);
        }

        public int GetWriteNextBlockCommand()
        {
            // Subcommand 15 is used both for play-prompt (write) and max-blocks (read); only the
            // read bit tells them apart.
            const int nextBlockSubcommand = 14;
            return GenerateWriteCommand(nextBlockSubcommand);
        }

        public int GetReadFirstBlockCommand(int eventId)
        {
            return GenerateReadCommand(eventId);
        }

        public int GetPlayPromptCommand()
        {
            const int playPromptSubcommand = 15;
            return GenerateWriteCommand(playPromptSubcommand);
        }

        public int GetReadMaxBlocksCommand()
        {
            const int maxBlocksSubcommand = 15;
            return GenerateReadCommand(maxBlocksSubcommand);
        }

        private int GenerateWriteCommand(int subCommand)
        {
            // Subcommands up to 15 fit below bit 14; a value of 16 or more would set the same bit
            // as ReadOperation.
            return BaseCommand | (subCommand << SubcommandStartBitPosition);
        }

        private int GenerateReadCommand(int subCommand)
        {
            return (BaseCommand | ReadOperation) | (subCommand << SubcommandStartBitPosition);
        }
    }
}
