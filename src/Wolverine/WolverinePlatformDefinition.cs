/*
 * Describes the Wolverine platform for the generic API. It lists every module definition used to
 * interpret this platform's firmware modules, and gives the default calibration ids. It also
 * provides factories for the Wolverine firmware read action, comms unlock action and firmware
 * module numbers. The firmware read action decodes the module table with
 * WolverineFirmwareTableInterpreter. The resulting firmware info is then given to these module
 * definitions.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.Wolverine.Calibration;
using TorreVik.Eulear.EulearApi.Wolverine.MDA;
using TorreVik.Eulear.EulearApi.Wolverine.ProgramConfig;
using TorreVik.Eulear.EulearApi.Wolverine.AFS;
using TorreVik.Eulear.EulearApi.Wolverine.ADRO;
using TorreVik.Eulear.EulearApi.Wolverine.ADM;
using TorreVik.Eulear.EulearApi.Wolverine.DDM;
using TorreVik.Eulear.EulearApi.Wolverine.MixedMode;
using TorreVik.Eulear.EulearApi.Wolverine.DFBC;
using TorreVik.Eulear.EulearApi.Wolverine.ENR;
using TorreVik.Eulear.EulearApi.Wolverine.ISS;
using TorreVik.Eulear.EulearApi.Wolverine.MCE;
using TorreVik.Eulear.EulearApi.Wolverine.WNR;
using TorreVik.Eulear.EulearApi.Wolverine.TuneAlerts;
using TorreVik.Eulear.EulearApi.Wolverine.UsageLogging;
using TorreVik.Eulear.EulearApi.Wolverine.MTS;
using TorreVik.Eulear.EulearApi.Wolverine.RemoteControl;
using TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverinePlatformDefinition : PlatformDefinition
    {
        public override IEnumerable<ModuleDefinition> GetModuleDefinitions()
        {
            return new ModuleDefinition[]
            {
                new SimpleInputModuleDefinition(PropertyItems.PropertyItemIds.Framework
                    .StandardPropertyItemIds.FrontMicModule, 0x3, 0),
                new SimpleInputModuleDefinition(PropertyItems.PropertyItemIds.Framework
                    .StandardPropertyItemIds.RearMicModule, 0x4, 0x3),
                new SimpleInputModuleDefinition(PropertyItems.PropertyItemIds.Framework
                    .StandardPropertyItemIds.DualMicModule, 0x19, 4),
                new SimpleInputModuleDefinition(PropertyItems.PropertyItemIds.Framework
                    .StandardPropertyItemIds.DaiModule, 0x6, 2),
                new GenericTelecoilModuleDefinition(
                     new WolverineTelecoilSensitivityGainAdjustAction(PropertyItems.PropertyItemIds
                        .Framework.StandardPropertyItemIds.TelecoilModule), 0x7),
                new WolverineCalibrationModuleDefinition(),
                new WolverineMdaModuleDefinition(),
                new WolverineProgramConfigModuleDefinition(),
                new WolverineFrameworkModuleDefinition(),
                new WolverineAdroModuleDefinition(),
                new WolverineAdmModuleDefinition(),
                new WolverineDdmModuleDefinition(),
                new WolverineMixedModeModuleDefinition(),
                new WolverineAfsModuleDefinition(),
                new WolverineDfbcModuleDefinition(),
                new WolverineEnrModuleDefinition(),
                new WolverineIssModuleDefinition(),
                new WolverineMceModuleDefinition(),
                new WolverineWnrModuleDefinition(),
                new WolverineTuneAlertsModuleDefinition(),
                new WolverineUsageLoggingModuleDefinition(),
                new WolverineMtsModuleDefinition(),
                new WolverineRemoteControlModuleDefinition(),
                new WolverineVoicePromptsModuleDefinition()
            };
        }

        public override IEnumerable<int> GetDefaultCalibrationIds()
        {
            // The default set covers ids 1 to 7 and 9, leaving out 8.
            return new[] {1, 2, 3, 4, 5, 6, 7, 9};
        }

        public override ReadFirmwareAction CreateReadFirmwareAction()
        {
            return new WolverineReadFirmwareAction();
        }

        public override CommsUnlockAction CreateCommsUnlockAction()
        {
            return new WolverineCommsUnlockAction();
        }

        public override FirmwareModuleNumbers CreateFirmwareModuleNumbers()
        {
            return new WolverineFirmwareModuleNumbers();
        }
    }
}
