/*
 * Builds the device command that saves a program's fitting: the program index goes in bits 12 and
 * up, and two flag bits are set from the program info.
 */
using System;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoFittingSaver : FittingSaver
    {
        protected override int GenerateSaveFittingCommand(ProgramInfo programInfo)
        {
            // Example: index 1 with both flags set gives 0x800021 | 0x1000 | 0x10000 | 0x20000 =
            // 0x831021.
            var command = 0x800021 | (programInfo.Index << 12);
            if (programInfo.ShouldBeClearedOnWrite)
            {
                command |= 0x10000;
            }
             
            if (programInfo.IsAutoSwitchProgram)
            {
                command |= 0x20000;
            }
            return command;
        }
    }
}
