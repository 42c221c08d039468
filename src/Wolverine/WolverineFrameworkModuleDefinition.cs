/*
 * Defines the framework module, which is module 1. It has no properties of its own but supplies
 * the device-level actions. CreateActions builds one set of readers, writers and loaders and
 * shares them among the actions. When some program or unknown modules are not consumed by any
 * module definition, the fitting-table and program writes switch to merged or restricted variants.
 * These variants avoid overwriting data that the API cannot represent. Program and fitting-table
 * sizes come from the firmware info, so they follow either the interpreter's defaults or the
 * values from module 14.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.Wolverine.FittingTable;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineFrameworkModuleDefinition : BaseModuleDefinitionImpl
    {
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            // This definition claims only module number 1 from the firmware table.
            return new[] { 1 };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            // The framework contributes actions only, with no property group.
            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            // This flag selects between the merged/restricted write actions and the plain ones
            // further down.
            bool atLeastOneProgramOrUnknownBlockNotConsumed = moduleDefinitionParams
                .AnyUnconsumedProgramOrUnknownModules;

            int numPrograms = firmwareInfo.NumPrograms;
            int numFittingTableBlocks = firmwareInfo.NumFittingTableBlocks;

            // The same reader instance is passed to the fitting loader and to the two global
            // program data actions.
            var globalProgramDataReader = new WolverineGlobalProgramDataReader();
            var fittingLoader = new WolverineFittingLoader(globalProgramDataReader);
            var fittingSaver = new WolverineFittingSaver();
            // The reader and writer are sized by NumFittingTableBlocks from the firmware info.
            var fittingTableReader = new WolverineFittingTableReader(numFittingTableBlocks);
            var fittingTableWriter = new WolverineFittingTableWriter(numFittingTableBlocks);

            // This option makes the firmware info action expose internal details.
            bool showInternalOptions =
                moduleDefinitionParams.Options.Contains(StandardOptions.ShowInternalFirmwareInfoOption);
            // Several actions take raw command ids. Read and write of global module data use 0xBC
            // and 0xCC, and the logging variants pair 0xAC with 0xBC for reads and 0x9C with 0xCC
            // for writes.
            return new EulearAction[]
            {
                new GetFirmwareInfoAction(firmwareInfo, showInternalOptions),
                new SimpleCommandAction(0x1A, PropertyItemIds.Framework.ActivateActionIds.Action),
                new SimpleCommandAction(0x0A, PropertyItemIds.Framework.MuteActionIds.Action),
                KeylockAction.Enable.Create(0x2A),
                KeylockAction.Disable.Create(0x3A),
                new GetIsWriteProgramRestrictedAction(atLeastOneProgramOrUnknownBlockNotConsumed),
                new ClearHistoryAction(),
                new ReadFittingTableAction(fittingTableReader),
                atLeastOneProgramOrUnknownBlockNotConsumed //write fitting table
                    ? new WriteMergedFittingTableAction(fittingTableWriter, fittingTableReader)
                    : new WriteFittingTableAction(fittingTableWriter),
                new ReadProgramAction(fittingLoader, numPrograms),
                atLeastOneProgramOrUnknownBlockNotConsumed //write program
                    ? new RestrictedWriteProgramAction(fittingSaver, fittingLoader, numPrograms)
                    : new UnrestrictedWriteProgramAction(fittingSaver, numPrograms),
                new WriteProgramToRamAction(numPrograms),
                new ReadProgramAndPopulateProgramRamHistoryAction(numPrograms, atLeastOneProgramOrUnknownBlockNotConsumed),
                new ReadGlobalProgramDataAction(numPrograms, globalProgramDataReader),
                new GetGlobalProgramDataAndValidProgramsAction(numPrograms, globalProgramDataReader),
                new WriteProgramAndStartupDelayAction(numPrograms),
                new WriteStartupDelayAction(new WolverineGlobalProgramDataWriter()),
                new ReadGlobalModuleDataAction(0xBC),
                new WriteGlobalModuleDataAction(0xCC),
                new ReadLoggingAndGlobalModuleDataAction(0xAC, 0xBC),
                new WriteLoggingAndGlobalModuleDataAction(0x9C, 0xCC),
                new GetGainAdjustAction(firmwareInfo.NumberOfFftBins),
                new GetInputModeIdAction(),
                new WolverineInputModulesRecordDataAction()
            };
        }
    }
}
