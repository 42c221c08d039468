/*
 * Registers the rocker-switch module (module number 0x22) as a global module. It is active only
 * when the firmware reports that module and its version passes the support check. When it is
 * supported, the module claims its number, creates three properties with defaults, and offers one
 * read action and one write action. Those actions find the properties under GlobalModules and move
 * them to and from the device. When it is not supported, each hook returns the base class's empty
 * value.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.RockerSwitch
{
    using System.Collections.Generic;
    using System.Linq;
    using PropertyItems;
    using PropertyItems.Choices;
    using PropertyItems.PropertyItemIds.RockerSwitch;

    /// <summary>
    /// Module Id 0x22
    /// </summary>
    internal class EzairoRockerSwitchModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int EzairoRockerSwitchModuleNumber = 0x22;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsRockerSwitchSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> result = new[] { EzairoRockerSwitchModuleNumber };
            return result;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsRockerSwitchSupported(moduleDefinitionParams.FirmwareInfo))
            {
                // This returns the shared empty value instead of null, unlike the remote-control
                // definition.
                return NoProperties;
            }

            // Defaults: disabled, a 3.0 s long-press threshold, and short press for volume with
            // long press for program. The write action turns 3.0 s into threshold word 30, which
            // is inside its 0.1 to 10 s range.
            var properties = new PropertyItem[]
                             {
                                 new ChoicePropertyItem(
                                     RockerSwitchPropertyItemIds.Enabled,
                                     BooleanChoice.AllChoices.Cast<Choice>(),
                                     BooleanChoice.False),
                                 new NumericPropertyItem(RockerSwitchPropertyItemIds.LongPressThreshold_s)
                                     {
                                         Value = 3.0m
                                     },
                                 new ChoicePropertyItem(
                                     RockerSwitchPropertyItemIds.Mode,
                                     RockerSwitchModeChoice.AllChoices.Cast<Choice>(),
                                     RockerSwitchModeChoice.ShortPressVolumeLongPressProgram),
                             };

            return new PropertyGroup(RockerSwitchPropertyItemIds.RockerSwitchModule, properties);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsRockerSwitchSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoActions;
            }

            // The read and write actions both depend on the properties created above existing
            // under GlobalModules.
            return new EulearAction[] { new EzairoRockerSwitchReadAction(), new EzairoRockerSwitchWriteAction() };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            // This module needs no calibration data.
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            // The GlobalModule tag matches where both actions look for the module:
            // Properties[GlobalModules].
            return new[] { StandardTags.GlobalModule };
        }

        private static bool IsRockerSwitchSupported(FirmwareInfo firmwareInfo)
        {
            var module = firmwareInfo.GetModuleInfoIfExistsFor(EzairoRockerSwitchModuleNumber, 0);
            // The module must exist at index 0 and its version must pass IsWithin(3, 2).
            return module != null && module.ModuleVersion.IsWithin(3, 2);
        }
    }
}
