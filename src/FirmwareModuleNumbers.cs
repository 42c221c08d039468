/*
 * Base for tables of known firmware module numbers. Derived classes list program and non-program
 * numbers, usually by filtering ModuleNumberInfo entries, whose flag combinations these helpers
 * test.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    internal abstract class FirmwareModuleNumbers
    {
        protected class ModuleNumberInfo
        {
            public ModuleNumberInfo(int moduleNumber, ModuleType moduleType)
            {
                ModuleNumber = moduleNumber;
                ModuleType = moduleType;
            }

            public int ModuleNumber { get; private set; }

            public ModuleType ModuleType { get; private set; }
        }

        [System.Flags]
        protected enum ModuleType
        {
            None = 0,
            Special = 1 << 0,
            Program = 1 << 1,
            Global = 1 << 2,
            Logging = 1 << 3,
            StandAlone = 1 << 4
        }

        public abstract IEnumerable<int> ProgramModuleNumbers { get; }

        public abstract IEnumerable<int> NonProgramModuleNumbers { get; }

        protected static bool IsProgramModuleType(ModuleNumberInfo moduleNumberInfo)
        {
            // Only the Program bit is checked, and other bits are ignored.
            return (moduleNumberInfo.ModuleType & ModuleType.Program) == ModuleType.Program;
        }

        protected static bool IsNonProgramModuleType(ModuleNumberInfo moduleNumberInfo)
        {
            // Any one of the four non-program bits is enough. Program|Global passes both tests,
            // and None passes neither.
            return (moduleNumberInfo.ModuleType & (ModuleType.Special | ModuleType.Global | ModuleType.Logging | ModuleType.StandAlone)) != 0;
        }
    }
}
