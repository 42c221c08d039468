/*
 * Names the command history slots. It defines fixed ids for RAM and EEPROM targets, and one EEPROM
 * id per program built from the program index. DefaultIds puts them all together for a given
 * program count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.History
{
    internal static class CommandHistoryIds
    {
        public static readonly string DirectToEEPROM = "DirectToEEPROM";
        public static readonly string GlobalModuleRAM = "GlobalModuleRAM";
        public static readonly string GlobalModuleEEPROM = "GlobalModuleEEPROM";
        public static readonly string LoggingModuleRAM = "LoggingModuleRAM";
        public static readonly string LoggingModuleEEPROM = "LoggingModuleEEPROM";
        public static readonly string ProgramRAM = "ProgramRAM";

        public static string ProgramEEPROM(int programIndex)
        {
            // Index 2 gives "ProgramEEPROM2". Different indexes always give different ids.
            return "ProgramEEPROM" + programIndex;
        }

        public static IEnumerable<string> DefaultIds(int numPrograms)
        {
            // Enumerable.Range throws ArgumentOutOfRangeException for a negative count; a count of
            // 0 leaves only the six fixed ids.
            var programIndexes = Enumerable.Range(0, numPrograms);

            // Example: numPrograms 2 yields the six fixed ids in this order, followed by
            // "ProgramEEPROM0" and "ProgramEEPROM1".
            return new[]
            {
                    ProgramRAM,
                    DirectToEEPROM,
                    GlobalModuleRAM,
                    GlobalModuleEEPROM,
                    LoggingModuleRAM,
                    LoggingModuleEEPROM
            }
            .Concat(programIndexes.Select(ProgramEEPROM));
        }
    }
}
