/*
 * Describes the device configuration module, module number 1, for firmware that reports it. It
 * ranks the module's version into a support level, and that level chooses which device settings
 * exist, each with a default value. Actions are chosen by a hardware variant read from the
 * firmware version, giving either the 7100 or the 5900 read/write pair, both sized by the
 * firmware's FFT bin count. Support levels are cumulative, so each higher level keeps every
 * setting of the lower ones and adds more.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.DeviceConfig
{
    using DeviceConfigIds = PropertyItems.PropertyItemIds.DeviceConfig.DeviceConfigPropertyItemIds;
    using Choice = PropertyItems.Choices.Choice;
    using ChoicePropertyItem = PropertyItems.ChoicePropertyItem;
    using NumericPropertyItem = PropertyItems.NumericPropertyItem;
    using PropertyItem = PropertyItems.PropertyItem;
    using BooleanChoice = PropertyItems.Choices.BooleanChoice;
    using DeviceConfigVolumeControlModeChoice = PropertyItems.Choices.DeviceConfigVolumeControlModeChoice;
    using DeviceConfigSingleButtonModeChoice = PropertyItems.Choices.DeviceConfigSingleButtonModeChoice;
    using DeviceConfigSwitchModeChoice = PropertyItems.Choices.DeviceConfigSwitchModeChoice;

    internal class EzairoDeviceConfigModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int DeviceConfigModuleNumber = 1;

        /// <summary>
        /// Each nonzero value is also the version number tested by IsWithin in
        /// GetDeviceConfigSupportLevel, and the values' order decides which level wins when several
        /// match.
        /// </summary>
        private enum ModuleSupportLevel
        {
            NoSupport = 0,
            BaseSupport = 8,
            ConfigurableDio = 9,
            RechargeableBattery = 10,
        }

        #region moduleDefinition Methods
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            var deviceConfigSupportLevel = GetDeviceConfigSupportLevel(firmwareInfo);
            // A module that is present but matches no level counts as unsupported, just like an
            // absent one.
            if (ModuleSupportLevel.NoSupport == deviceConfigSupportLevel)
            {
                return NoModulesConsumed;
            }
            else
            {
                IEnumerable<int> consumedModules = new[] { DeviceConfigModuleNumber };
                return consumedModules;
            }
        }

        public override PropertyItems.PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var deviceConfigSupportLevel = GetDeviceConfigSupportLevel(moduleDefinitionParams.FirmwareInfo);
            
            if (ModuleSupportLevel.NoSupport == deviceConfigSupportLevel)
            {
                return NoProperties;
            }
            else
            {
                return new PropertyItems.PropertyGroup(
                    DeviceConfigIds.DeviceConfigModule,
                    GetModulePropertyMembers(deviceConfigSupportLevel));
            }
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            var deviceConfigSupportLevel = GetDeviceConfigSupportLevel(firmwareInfo);
            if (ModuleSupportLevel.NoSupport == deviceConfigSupportLevel)
            {
                return NoActions;
            }

            // The FFT bin count is passed as the config data size to both the read action and the
            // write action.
            var configDataSize = firmwareInfo.NumberOfFftBins;

            // Variant 2 or higher selects the 7100 actions; any lower variant, including 0,
            // selects the 5900 actions.
            if (Is7100(firmwareInfo.FirmwareVersion))
            {
                return new EulearAction[]
                {
                    new EzairoDeviceConfigRead7100Action(configDataSize),
                    new EzairoDeviceConfigWrite7100Action(configDataSize),
                };
            }
            else
            {
                return new EulearAction[]
                {
                    new EzairoDeviceConfigRead5900Action(configDataSize),
                    new EzairoDeviceConfigWrite5900Action(configDataSize),
                };
            }
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            // No calibration ids are returned, even when the module is supported.
            return NoCalibrationIdsRequired;
        }

        /// <summary>
        /// Tagged as a top-level module, whereas the DFBC definition is tagged as a program module.
        /// </summary>
        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.TopLevelModule };
        }
        #endregion

        /// <summary>
        /// Levels are tried from highest to lowest, 10, 9, 8 and then 0, and the first whose value
        /// passes ModuleVersion.IsWithin(value, 1) is returned; if none passes, the result is
        /// NoSupport.
        /// </summary>
        private static ModuleSupportLevel GetDeviceConfigSupportLevel(FirmwareInfo firmwareInfo)
        {
            var deviceConfigModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(DeviceConfigModuleNumber);

            if (deviceConfigModuleInfo == null)
            {
                return ModuleSupportLevel.NoSupport;
            }

            // Find the highest support level for the given device config module version
            foreach (var possibleSupportLevel in Enum
                .GetValues(typeof(ModuleSupportLevel))
                .Cast<ModuleSupportLevel>()
                .OrderByDescending(m => m))
            {
                // NoSupport is tried as well, but a match on it still returns NoSupport.
                if (deviceConfigModuleInfo.ModuleVersion.IsWithin((int)possibleSupportLevel, 1))
                {
                    return possibleSupportLevel;
                }
            }

            return ModuleSupportLevel.NoSupport;
        }

        private static bool Is7100(int firmwareVersion)
        {
            // Takes bits 16 to 23 of the version: 0x00020000 gives 0x02 and counts as 7100, while
            // 0x00010000 gives 0x01 and leads to the 5900 actions.
            var hardwareVariant = (firmwareVersion >> 16) & 0xFF;
            return hardwareVariant >= 0x02;
        }

        #region Private implementation

        /// <summary>
        /// Items are created only as the property group enumerates this iterator. Level 8 yields 19
        /// items, level 9 adds the DIO mode for 20, and level 10 adds two rechargeable thresholds
        /// for 22. NoSupport yields nothing, and CreateProperties never passes it.
        /// </summary>
        private static IEnumerable<PropertyItem> GetModulePropertyMembers(ModuleSupportLevel supportLevel)
        {
            // Base Support
            if (supportLevel >= ModuleSupportLevel.BaseSupport)
            {
                yield return new NumericPropertyItem(DeviceConfigIds.CommsUnlockKey) { Value = 0x0 };
                yield return new ChoicePropertyItem(DeviceConfigIds.VolumeControlMode, DeviceConfigVolumeControlModeChoice.AllChoices.Cast<Choice>(), DeviceConfigVolumeControlModeChoice.Analog);
                yield return new ChoicePropertyItem(DeviceConfigIds.PreserveVolumeEnabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False);
                yield return new NumericPropertyItem(DeviceConfigIds.DigitalVolumeControlStepSize_dB) { Value = 3 };
                yield return new ChoicePropertyItem(DeviceConfigIds.SingleButtonMode, DeviceConfigSingleButtonModeChoice.AllChoices.Cast<Choice>(), DeviceConfigSingleButtonModeChoice.StepUpStepDown);
                yield return new ChoicePropertyItem(DeviceConfigIds.PreserveProgramEnabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False);
                yield return new NumericPropertyItem(DeviceConfigIds.BatteryCheckInterval_ms) { Value = (60 * 1000) * 5 }; // 5 minutes
                yield return new NumericPropertyItem(DeviceConfigIds.FlatBatteryWarningThreshold_V) { Value = 1.1M };
                yield return new NumericPropertyItem(DeviceConfigIds.TimeBelowThresholdBeforeFlatBatteryWarning_ms) { Value = 1600 };
                yield return new NumericPropertyItem(DeviceConfigIds.FlatBatteryShutdownThreshold_V) { Value = 1.0M };
                yield return new NumericPropertyItem(DeviceConfigIds.ProgramBeepLength_ms) { Value = 250 };
                yield return new ChoicePropertyItem(DeviceConfigIds.ProgramBeepsEnabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.True);
                yield return new ChoicePropertyItem(DeviceConfigIds.ProgramSingleBeepOnly, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False);
                yield return new ChoicePropertyItem(DeviceConfigIds.DisableAudioDuringProgramBeeps, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.True);
                yield return new ChoicePropertyItem(DeviceConfigIds.VolumeBeepsEnabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.True);
                yield return new ChoicePropertyItem(DeviceConfigIds.SwitchMode, DeviceConfigSwitchModeChoice.AllChoices.Cast<Choice>(), DeviceConfigSwitchModeChoice.OneMomentaryButton);
                yield return new NumericPropertyItem(DeviceConfigIds.FlatBatteryBeepLength_ms) { Value = 124 };
                yield return new NumericPropertyItem(DeviceConfigIds.NumberOfFlatBatteryWarningBeeps) { Value = 3 };
                yield return new NumericPropertyItem(DeviceConfigIds.NumberOfFlatBatteryShutdownBeeps) { Value = 6 };
            }
 
            // Configurable DIO
            if (supportLevel >= ModuleSupportLevel.ConfigurableDio)
            {
                yield return new ChoicePropertyItem(DeviceConfigIds.EzairoDioConfigurationMode, PropertyItems.Choices.EzairoDioConfigurationChoice.AllChoices, PropertyItems.Choices.EzairoDioConfigurationChoice.Undefined);
            }

            if (supportLevel >= ModuleSupportLevel.RechargeableBattery)
            {
                // The rechargeable defaults, 1.4 V for warning and 1.25 V for shutdown, sit above
                // the base level's flat-battery defaults of 1.1 V and 1.0 V.
                yield return new NumericPropertyItem(DeviceConfigIds.RechargeableBatteryWarningThreshold_V) { Value = 1.4M };
                yield return new NumericPropertyItem(DeviceConfigIds.RechargeableBatteryShutdownThreshold_V) { Value = 1.25M };
            }
        }
        #endregion
    }
}
