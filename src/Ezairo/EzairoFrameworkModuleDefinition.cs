/*
 * Describes the framework module, module number 1, which contributes no properties but supplies
 * the device-level action set. The actions are built from the firmware info's program count,
 * fitting table block count and FFT bin count. Whether program writing is restricted picks the
 * plain or the merging/restricted variants of the fitting table and program write actions. The
 * loader, saver and global program data reader built here are shared between several of the
 * actions.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.Ezairo.DisconnectCheck;
using TorreVik.Eulear.EulearApi.Ezairo.FittingTable;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoFrameworkModuleDefinition : BaseModuleDefinitionImpl
    {
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            // Claims module 1, the same number the firmware table interpreter treats as the
            // framework module, so it is counted as consumed.
            return new[] { 1 };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            // The framework exposes only actions; null signals that there is no property group.
            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            // Writing is restricted when the firmware reports any program module or unknown module
            // that no definition consumes. That case selects the restricted write variants below.
            var isWriteProgramRestricted = moduleDefinitionParams.AnyUnconsumedProgramOrUnknownModules;
            
            var numPrograms = firmwareInfo.NumPrograms;
            var numFittingTableBlocks = firmwareInfo.NumFittingTableBlocks;

            // One reader instance is shared by the fitting loader and both global program data
            // actions, so they all read global program data the same way.
            var globalProgramDataReader = new EzairoGlobalProgramDataReader();
            var loader = new EzairoFittingLoader(globalProgramDataReader);
            var saver = new EzairoFittingSaver();
            var fittingTableReader = new EzairoFittingTableReader(numFittingTableBlocks);
            var fittingTableWriter = new EzairoFittingTableWriter(numFittingTableBlocks);
            // Controls whether GetFirmwareInfoAction includes the internal firmware details.
            var showInternalFirmwareInfo = moduleDefinitionParams.Options.Contains(StandardOptions.ShowInternalFirmwareInfoOption);


            // The numeric arguments are device command words passed straight through to generic
            // actions. Read and write command pairs, for example 0x8000A1 and 0x800091 for global
            // module data, have to stay matched with each other.
            return new EulearAction[]
            {
                    new GetFirmwareInfoAction(firmwareInfo, showInternalFirmwareInfo),
                    new SimpleCommandAction(0x800010, PropertyItemIds.Framework.ActivateActionIds.Action),
                    new SimpleCommandAction(0x800000, PropertyItemIds.Framework.MuteActionIds.Action),
                    KeylockAction.Enable.Create(0x801020),
                    KeylockAction.Disable.Create(0x800020),
                    new GetIsWriteProgramRestrictedAction(isWriteProgramRestricted),
                    new EzairoGetIsConnectedAction(),
                    new EzairoGetDisconnectCheckValueAction(),
                    new EzairoSetDisconnectCheckValueAction(),
                    new ClearHistoryAction(),
                    new ReadFittingTableAction(fittingTableReader),
                    !isWriteProgramRestricted ? (EulearAction)new WriteFittingTableAction(fittingTableWriter) : new WriteMergedFittingTableAction(fittingTableWriter, fittingTableReader),
                    new ReadProgramAction(loader, numPrograms),
                    !isWriteProgramRestricted ? (EulearAction)new UnrestrictedWriteProgramAction(saver, numPrograms) : new RestrictedWriteProgramAction(saver, loader, numPrograms),
                    new WriteProgramToRamAction(numPrograms),
                    new ReadProgramAndPopulateProgramRamHistoryAction(numPrograms, isWriteProgramRestricted) ,
                    new ReadGlobalProgramDataAction(numPrograms, globalProgramDataReader),
                    new GetGlobalProgramDataAndValidProgramsAction(numPrograms, globalProgramDataReader),
                    new WriteProgramAndStartupDelayAction(numPrograms),
                    new WriteStartupDelayAction(new EzairoGlobalProgramDataWriter()),
                    new ReadGlobalModuleDataAction(0x8000A1),
                    new WriteGlobalModuleDataAction(0x800091),
                    new ReadLoggingAndGlobalModuleDataAction(0x8000C1, 0x8000A1),
                    new WriteLoggingAndGlobalModuleDataAction(0x8000B1, 0x800091),
                    new GetGainAdjustAction(firmwareInfo.NumberOfFftBins),
                    new GetInputModeIdAction()
            };
        }
    }
}
