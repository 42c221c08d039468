/*
 * Holds the Wolverine firmware module table and derives two views of it. Each entry pairs a module
 * number with ModuleType flags. ProgramModuleNumbers filters the table with the base class's
 * IsProgramModuleType predicate. NonProgramModuleNumbers filters it with IsNonProgramModuleType.
 * Both return only the numbers, in table order.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
  internal class WolverineFirmwareModuleNumbers : FirmwareModuleNumbers
  {
    /// <summary>
    /// Numbers 34, 38 and 42 are not listed, so neither property ever yields them. Entries are in
    /// ascending number order, and that order carries through to both properties. Module 1 combines
    /// the Program and StandAlone flags, so which list it lands in rests on the base predicates.
    /// </summary>
    private static readonly IEnumerable<ModuleNumberInfo> AllModuleInfos =
      new[]
        {
          new ModuleNumberInfo(1, ModuleType.Program | ModuleType.StandAlone),
          new ModuleNumberInfo(2, ModuleType.Program),
          new ModuleNumberInfo(3, ModuleType.StandAlone),
          new ModuleNumberInfo(4, ModuleType.Program), 
          new ModuleNumberInfo(5, ModuleType.Program), 
          new ModuleNumberInfo(6, ModuleType.Program), 
          new ModuleNumberInfo(7, ModuleType.Program), 
          new ModuleNumberInfo(8, ModuleType.Program), 
          new ModuleNumberInfo(9, ModuleType.Program), 
          new ModuleNumberInfo(10, ModuleType.Program), 
          new ModuleNumberInfo(11, ModuleType.Program), 
          new ModuleNumberInfo(12, ModuleType.Program), 
          new ModuleNumberInfo(13, ModuleType.Program), 
          new ModuleNumberInfo(14, ModuleType.Special), 
          new ModuleNumberInfo(15, ModuleType.Logging), 
          new ModuleNumberInfo(16, ModuleType.Logging), 
          new ModuleNumberInfo(17, ModuleType.StandAlone), 
          new ModuleNumberInfo(18, ModuleType.StandAlone), 
          new ModuleNumberInfo(19, ModuleType.Program), 
          new ModuleNumberInfo(20, ModuleType.Global),
          new ModuleNumberInfo(21, ModuleType.Program),
          new ModuleNumberInfo(22, ModuleType.StandAlone), 
          new ModuleNumberInfo(23, ModuleType.Global), 
          new ModuleNumberInfo(24, ModuleType.StandAlone), 
          new ModuleNumberInfo(25, ModuleType.StandAlone), 
          new ModuleNumberInfo(26, ModuleType.StandAlone), 
          new ModuleNumberInfo(27, ModuleType.Logging), 
          new ModuleNumberInfo(28, ModuleType.Logging), 
          new ModuleNumberInfo(29, ModuleType.Logging), 
          new ModuleNumberInfo(30, ModuleType.Global), 
          new ModuleNumberInfo(31, ModuleType.Logging), 
          new ModuleNumberInfo(32, ModuleType.Program), 
          new ModuleNumberInfo(33, ModuleType.Logging), 
          new ModuleNumberInfo(35, ModuleType.Program), 
          new ModuleNumberInfo(36, ModuleType.Program), 
          new ModuleNumberInfo(37, ModuleType.Program), 
          new ModuleNumberInfo(39, ModuleType.Logging), 
          new ModuleNumberInfo(40, ModuleType.StandAlone), 
          new ModuleNumberInfo(41, ModuleType.StandAlone), 
          new ModuleNumberInfo(43, ModuleType.Program), 
          new ModuleNumberInfo(44, ModuleType.StandAlone), 
          new ModuleNumberInfo(45, ModuleType.Program), 
          new ModuleNumberInfo(46, ModuleType.Global) 
        };

    public override IEnumerable<int> ProgramModuleNumbers
    {
      // The query is deferred, so the table is filtered again each time the result is enumerated;
      // call ToList if it is walked repeatedly.
      get { return AllModuleInfos.Where(IsProgramModuleType).Select(x => x.ModuleNumber); }
    }

    public override IEnumerable<int> NonProgramModuleNumbers
    {
      // Uses the same deferred filtering as ProgramModuleNumbers, but with the non-program
      // predicate.
      get{ return AllModuleInfos.Where(IsNonProgramModuleType).Select(x => x.ModuleNumber); }
    }
  }
}
