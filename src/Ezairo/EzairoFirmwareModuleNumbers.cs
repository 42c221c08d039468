/*
 * Holds a fixed table of known firmware module numbers, each tagged with one or more ModuleType
 * flags. It exposes two filtered views of that table: program module numbers and non-program
 * module numbers. Which entries land in each view is decided by the inherited predicates
 * IsProgramModuleType and IsNonProgramModuleType. Module numbers missing from the table appear in
 * neither view.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoFirmwareModuleNumbers : FirmwareModuleNumbers
    {
        /// <summary>
        /// The table is in ascending module number order, and the two properties below return
        /// numbers in this same order. Some numbers are absent (4, 6, 25 to 28, 44, 50, 64 and 71),
        /// so those modules are unknown to both views. Entries 1, 33, 42 and 51 carry two flags
        /// combined with |. Whether such an entry appears in one view or both depends on how the
        /// inherited predicates test the flags. The array is exposed only as IEnumerable, so the
        /// class treats it as read-only.
        /// </summary>
        private static readonly IEnumerable<ModuleNumberInfo> AllModuleInfos = new[]
        {
            new ModuleNumberInfo(1, ModuleType.Program | ModuleType.StandAlone),
            new ModuleNumberInfo(2, ModuleType.Program),
            new ModuleNumberInfo(3, ModuleType.StandAlone),
            new ModuleNumberInfo(5, ModuleType.Program),
            new ModuleNumberInfo(7, ModuleType.Program),
            new ModuleNumberInfo(8, ModuleType.Program),
            new ModuleNumberInfo(9, ModuleType.Program),
            new ModuleNumberInfo(10, ModuleType.Program),
            new ModuleNumberInfo(11, ModuleType.Program),
            new ModuleNumberInfo(12, ModuleType.Program),
            new ModuleNumberInfo(13, ModuleType.Logging),
            new ModuleNumberInfo(14, ModuleType.Program),
            new ModuleNumberInfo(15, ModuleType.StandAlone),
            new ModuleNumberInfo(16, ModuleType.StandAlone),
            new ModuleNumberInfo(17, ModuleType.Logging),
            new ModuleNumberInfo(18, ModuleType.Logging),
            new ModuleNumberInfo(19, ModuleType.Logging),
            new ModuleNumberInfo(20, ModuleType.Program),
            new ModuleNumberInfo(21, ModuleType.Program),
            new ModuleNumberInfo(22, ModuleType.StandAlone),
            new ModuleNumberInfo(23, ModuleType.Program),
            new ModuleNumberInfo(24, ModuleType.Global),
            new ModuleNumberInfo(29, ModuleType.Program),
            new ModuleNumberInfo(30, ModuleType.Program),
            new ModuleNumberInfo(31, ModuleType.Logging),
            new ModuleNumberInfo(32, ModuleType.Logging),
            new ModuleNumberInfo(33, ModuleType.Program | ModuleType.Logging),
            new ModuleNumberInfo(34, ModuleType.Global),
            new ModuleNumberInfo(35, ModuleType.Special),
            new ModuleNumberInfo(36, ModuleType.Program),
            new ModuleNumberInfo(37, ModuleType.Program),
            new ModuleNumberInfo(38, ModuleType.StandAlone),
            new ModuleNumberInfo(39, ModuleType.StandAlone),
            new ModuleNumberInfo(40, ModuleType.StandAlone),
            new ModuleNumberInfo(41, ModuleType.Global),
            new ModuleNumberInfo(42, ModuleType.Program | ModuleType.Logging),
            new ModuleNumberInfo(43, ModuleType.Logging),
            new ModuleNumberInfo(45, ModuleType.StandAlone),
            new ModuleNumberInfo(46, ModuleType.Global),
            new ModuleNumberInfo(47, ModuleType.Global),
            new ModuleNumberInfo(48, ModuleType.StandAlone),
            new ModuleNumberInfo(49, ModuleType.Global),
            new ModuleNumberInfo(51, ModuleType.Program | ModuleType.Global),
            new ModuleNumberInfo(52, ModuleType.Global),
            new ModuleNumberInfo(53, ModuleType.Logging),
            new ModuleNumberInfo(54, ModuleType.StandAlone),
            new ModuleNumberInfo(55, ModuleType.StandAlone),
            new ModuleNumberInfo(56, ModuleType.Special),
            new ModuleNumberInfo(57, ModuleType.Program),
            new ModuleNumberInfo(58, ModuleType.Program),
            new ModuleNumberInfo(59, ModuleType.Global),
            new ModuleNumberInfo(60, ModuleType.Special),
            new ModuleNumberInfo(61, ModuleType.Global),
            new ModuleNumberInfo(62, ModuleType.Global),
            new ModuleNumberInfo(63, ModuleType.Logging),
            new ModuleNumberInfo(65, ModuleType.StandAlone),
            new ModuleNumberInfo(66, ModuleType.Global),
            new ModuleNumberInfo(67, ModuleType.Logging),
            new ModuleNumberInfo(68, ModuleType.Global),
            new ModuleNumberInfo(69, ModuleType.Logging),
            new ModuleNumberInfo(70, ModuleType.Global),
            new ModuleNumberInfo(72, ModuleType.Global),
            new ModuleNumberInfo(73, ModuleType.Program),
            new ModuleNumberInfo(74, ModuleType.Special),
            new ModuleNumberInfo(75, ModuleType.StandAlone),
            new ModuleNumberInfo(76, ModuleType.Program),
            new ModuleNumberInfo(77, ModuleType.Global),
            new ModuleNumberInfo(78, ModuleType.Global),
            new ModuleNumberInfo(79, ModuleType.Global),
            new ModuleNumberInfo(80, ModuleType.Global),
            new ModuleNumberInfo(81, ModuleType.StandAlone),
            new ModuleNumberInfo(82, ModuleType.Program),
            new ModuleNumberInfo(83, ModuleType.Program),
            new ModuleNumberInfo(84, ModuleType.Program),
            new ModuleNumberInfo(85, ModuleType.Program),
            new ModuleNumberInfo(86, ModuleType.Program),
            new ModuleNumberInfo(87, ModuleType.Global),
            new ModuleNumberInfo(88, ModuleType.Program),
            new ModuleNumberInfo(89, ModuleType.StandAlone),
            new ModuleNumberInfo(90, ModuleType.Global),
            new ModuleNumberInfo(91, ModuleType.Program),
            new ModuleNumberInfo(92, ModuleType.StandAlone)
        };
        
        /// <summary>
        /// A deferred LINQ query that is re-run over the table on every enumeration, yielding only
        /// module numbers whose info passes IsProgramModuleType. For example, module 2, tagged
        /// Program only, is yielded here if that predicate accepts the Program flag.
        /// </summary>
        public override IEnumerable<int> ProgramModuleNumbers => AllModuleInfos.Where(IsProgramModuleType).Select(x => x.ModuleNumber);

        /// <summary>
        /// The complementary view, also re-evaluated on each enumeration, using
        /// IsNonProgramModuleType. Its result is a true complement of ProgramModuleNumbers only if
        /// the two inherited predicates are exact opposites; for multi-flag entries such as 33
        /// (Program | Logging), that depends on those predicates.
        /// </summary>
        public override IEnumerable<int> NonProgramModuleNumbers => AllModuleInfos.Where(IsNonProgramModuleType).Select(x => x.ModuleNumber);
    }
}
