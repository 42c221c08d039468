/*
 * Loads a stored fitting for one program into device RAM. It first checks the index against the
 * device's global program data, then sends the load command, then updates the command history for
 * that program.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    using System;
    using History;

    internal static class EzairoReadWriteProgramCommonMethods
    {
        public static void LoadFittingToRam(EulearActionParams eulearActionParams, int programIndex)
        {
            // Validation happens before anything is sent, so a disabled program never reaches the
            // device or the history.
            ThrowIfProgramIndexNotValid(eulearActionParams, programIndex);
            SendLoadFittingCommand(eulearActionParams, programIndex);

            // The history is changed only after SendData returns, so a failed send leaves it as it
            // was.
            eulearActionParams.CommandHistories.ProgramHistoryCopyEepromToRamFor(programIndex);
        }

        private static void ThrowIfProgramIndexNotValid(EulearActionParams eulearActionParams, int programIndex)
        {
            var globalProgramData = new EzairoGlobalProgramDataReader().ReadGlobalProgramData(eulearActionParams.ConnectionAgent);
            if (!globalProgramData.IsValidProgramIndex(programIndex))
            {
                throw new InvalidOperationException("Cannot read disabled program");
            }
        }

        private static void SendLoadFittingCommand(EulearActionParams eulearActionParams, int programIndex)
        {
            // The program index sits at bit 12 and up; for example, index 2 gives 0x800031 |
            // 0x2000 = 0x802031.
            var commandId = 0x800031 | (programIndex << 12);
            eulearActionParams.ConnectionAgent.SendData(commandId, new long[] { });
        }
    }
}
