/*
 * Loads a stored program's fitting through the shared FittingLoader path. It supplies the load
 * command 0x5C, with the program index plus one in bits 8 and up, and pauses for 100 ms after each
 * load.
 */
using System;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineFittingLoader : FittingLoader
    {
        public WolverineFittingLoader(GlobalProgramDataReader globalProgramDataReader)
            : base(globalProgramDataReader)
        {
        }

        protected override int GenerateLoadFittingCommand(ProgramInfo programInfo)
        {
            // Example: program index 0 gives 0x15C.
            return 0x5C | ((programInfo.Index + 1) << 8);
        }

        public override void LoadFitting(ProgramInfo programInfo, EulearActionParams eulearActionParams)
        {
            base.LoadFitting(programInfo, eulearActionParams);
            // The pause runs after the base load has completed, before control returns to the
            // caller.
            eulearActionParams.TimeServices.Sleep(TimeSpan.FromMilliseconds(100));
        }
    }
}
