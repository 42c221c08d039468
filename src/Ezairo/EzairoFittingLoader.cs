/*
 * Builds the device command that loads the fitting for a given program, with the program index
 * placed in bits 12 and up.
 */
using System;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoFittingLoader : FittingLoader
    {
        public EzairoFittingLoader(GlobalProgramDataReader globalProgramDataReader) : base(globalProgramDataReader)
        {
        }

        protected override int GenerateLoadFittingCommand(ProgramInfo programInfo)
        {
            // Program index 3 gives 0x800031 | 0x3000 = 0x803031.
            return 0x800031 | (programInfo.Index << 12);
        }
    }
}
