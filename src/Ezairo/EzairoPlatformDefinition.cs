/*
 * Describes the Ezairo platform to the shared framework by overriding the PlatformDefinition
 * hooks. It hands out the set of module definitions, a fixed list of default calibration ids, and
 * factories for the firmware-read, comms-unlock and firmware-module-number helpers. Each override
 * builds new objects on every call, so no instance is shared between callers. Several module
 * definitions are set up here with arguments, such as the telecoil module, which takes an
 * EzairoTelecoilGainAdjustAction so its gain follows the device's telecoil sensitivity
 * calibration.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    using System.Collections.Generic;
    using EulearApi.PropertyItems;
    using EulearApi.PropertyItems.PropertyItemIds.Framework;

    internal class EzairoPlatformDefinition : PlatformDefinition
    {
        public override IEnumerable<ModuleDefinition> GetModuleDefinitions()
        {
            // A new array is built on each call, so module definitions are not reused between
            // callers; the numeric arguments to the simple input modules are passed through as
            // given.
            return new ModuleDefinition[]
            {
                new SimpleInputModuleDefinition(StandardPropertyItemIds.FrontMicModule, 3, 0),
                new SimpleInputModuleDefinition(StandardPropertyItemIds.RearMicModule, 4, 3),
                new SimpleInputModuleDefinition(StandardPropertyItemIds.DualMicModule, 30, 4),
                new SimpleInputModuleDefinition(StandardPropertyItemIds.DaiModule, 6, 2),
                new GenericTelecoilModuleDefinition(new EzairoTelecoilGainAdjustAction(), 5),
                new Calibration.EzairoCalibrationModuleDefinition(),
                new EzairoFrameworkModuleDefinition(),
                new MDA.EzairoMdaModuleDefinition(),
                new ProgramConfig.EzairoProgramConfigModuleDefinition(),
                new CAS.EzairoCasModuleDefinition(CAS.EzairoCasSupportInfo.KnownSupportInfoImplementations),
                new WDRC.EzairoWdrcModuleDefinition(),
                new DDM.EzairoDdmModuleDefinition(),
                new MixedMode.EzairoMixedModeModuleDefinition(),
                new DFBC.EzairoDfbcModuleDefinition(),
                new AFS.EzairoAfsModuleDefinition(),
                new MCNS.EzairoMcnsModuleDefinition(),
                new ENR.EzairoEnrModuleDefinition(),
                new NoiseGenerator.EzairoNoiseGeneratorModuleDefinition(),
                new ISS.EzairoIssModuleDefinition(),
                new WNR.EzairoWnrModuleDefinition(),
                new WDRCAcclimatisation.EzairoWdrcAcclimatisationProgramModuleDefinition(),
                new AGCO.EzairoAgcoModuleDefinition(),
                new RockerSwitch.EzairoRockerSwitchModuleDefinition(),
                new Standby.EzairoStandbyModuleDefinition(),
                new TuneAlerts.EzairoTuneAlertsModuleDefinition(),
                new PowerIn.EzairoPowerInModuleDefinition(),
                new UsageLogging.EzairoUsageLoggingModuleDefinition(),
                new NoiseQuietLogging.EzairoNoiseQuietLoggingModuleDefinition(),
                new OmniDirectionalLogging.EzairoOmniDirectionalLoggingModuleDefinition(),
                new WDRCAcclimatisation.EzairoWdrcAcclimatisationLoggingModuleDefinition(),
                new VolumeLearning.EzairoVolumeLearningModuleDefinition(),
                new CASAcclimatisation.EzairoCasAcclimatisationModuleDefinition(),
                new DeviceConfig.EzairoDeviceConfigModuleDefinition(),
                new MTS.EzairoMtsModuleDefinition(),
                new VoicePrompts.EzairoVoicePromptsModuleDefinition(),
                new RemoteControl.EzairoRemoteControlModuleDefinition(),
                new MFI.EzairoMfiModuleDefinition(),
                new TelecoilCalibration.EzairoTelecoilCalibrationModuleDefinition(),
                new TelecoilAGC.EzairoTelecoilAgcModuleDefinition(),
                new MCADM.EzairoMcadmModuleDefinition(),
                new BleUtilities.BleUtilitiesModuleDefinition(),
            };
        }

        /// <summary>
        /// Ids 1 to 8 are returned as the platform default; module definitions such as the WNR one
        /// report their own required subsets of ids.
        /// </summary>
        public override IEnumerable<int> GetDefaultCalibrationIds()
        {
            return new[] { 1, 2, 3, 4, 5, 6, 7, 8 }; // S2 cal ids
        }

        /// <summary>
        /// Reads firmware through the Ezairo firmware table interpreter, as set up in
        /// EzairoReadFirmwareAction.
        /// </summary>
        public override ReadFirmwareAction CreateReadFirmwareAction()
        {
            return new EzairoReadFirmwareAction();
        }

        public override CommsUnlockAction CreateCommsUnlockAction()
        {
            return new EzairoCommsUnlockAction();
        }

        /// <summary>
        /// Gives the framework the Ezairo-specific module numbering used when matching firmware
        /// modules.
        /// </summary>
        public override FirmwareModuleNumbers CreateFirmwareModuleNumbers()
        {
            return new EzairoFirmwareModuleNumbers();
        }
    }
}
