/*
 * Extension method that makes the device load a stored program into RAM. It first reads the global
 * program data and throws if the program index is not valid there. It then sends load command 0x5C
 * with the index plus one in bits 8 and up, records the EEPROM-to-RAM copy in the program history,
 * and waits 100 ms.
 */
using System;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal static class WolverineReadWriteProgramCommonMethods
    {
        public static void TellDspToLoadFittingToRamOrThrowIfCleared(this EulearActionParams eulearActionParams, int programIndex)
        {
            // The check comes first, so a disabled program is never loaded. Each call reads the
            // global data from the device again.
            ThrowIfProgramNotEnabled(programIndex, eulearActionParams.ConnectionAgent);
            int commandId = 0x5C | ((programIndex + 1) << 8);
            eulearActionParams.ConnectionAgent.SendData(commandId, new long[0]);
            // The history is updated only after the load command has been sent, so a failed send
            // leaves it unchanged.
            eulearActionParams.CommandHistories.ProgramHistoryCopyEepromToRamFor(programIndex);
            eulearActionParams.TimeServices.Sleep(TimeSpan.FromMilliseconds(100));
        }

        private static void ThrowIfProgramNotEnabled(int programIndex, ConnectionAgent connectionAgent)
        {
            var globalProgramDataReader = new WolverineGlobalProgramDataReader();
            GlobalProgramDataInfo globalProgramDataInfo = globalProgramDataReader.ReadGlobalProgramData(connectionAgent);
            bool isProgramEnabled = globalProgramDataInfo.IsValidProgramIndex(programIndex);
            if (!isProgramEnabled)
            {
                throw new InvalidOperationException("Cannot read disabled program");
            }
        }
    }
}
