/*
 * Builds the save command for a program: 0x0C with the program index plus one in bits 8 and up,
 * bit 11 set to clear, and bit 12 set for an auto-switch program.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineFittingSaver : FittingSaver
    {
        protected override int GenerateSaveFittingCommand(ProgramInfo programInfo)
        {
            // Example: index 1 with the clear flag gives 0x20C | 0x800 = 0xA0C. An index plus one
            // of up to 7 stays in bits 8 to 10, below the flag bits.
            int commandId = 0x0C | ((programInfo.Index + 1) << 8);
            if (programInfo.ShouldBeClearedOnWrite)
            {
                commandId = commandId | (0x1 << 11); //bit 11 
            }

            if (programInfo.IsAutoSwitchProgram)
            {
                commandId = commandId | (0x1 << 12); //bit 12
            }

            return commandId;
        }
    }
}
