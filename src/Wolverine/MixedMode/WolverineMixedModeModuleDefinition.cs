/*
 * Defines mixed mode as both a program module and an input module, active only when the firmware
 * reports module 9 with a version passing IsWithin(1, 1). Every override checks support first and
 * returns the base class's empty value, or null properties, when the check fails. When supported,
 * it adds a mic input scale setting defaulting to -6. It also adds four actions for recording,
 * submitting, telecoil sensitivity gain adjustment and the input mode name.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MixedMode;

namespace TorreVik.Eulear.EulearApi.Wolverine.MixedMode
{
    internal class WolverineMixedModeModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int WolverineMixedModedModuleNumber = 9;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!MixedModeIsSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            return new[] { WolverineMixedModedModuleNumber };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!MixedModeIsSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return null;
            }

            // The default of -6 is the value GetFittingTableItem stores as 0xFFFA.
            PropertyItem[] moduleChildItems =
            {
                new NumericPropertyItem(MixedModePropertyItemIds.MicInputScale_dB) { Value = -6 }
            };

            return new PropertyGroup(MixedModePropertyItemIds.MixedModeModule, moduleChildItems);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!MixedModeIsSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoActions;
            }

            // The telecoil action and the input-mode name action are both bound to the mixed mode
            // group.
            return new EulearAction[]
            {
                new WolverineMixedModeRecordDataAction(),
                new WolverineMixedModeSubmitAction(),
                new WolverineTelecoilSensitivityGainAdjustAction(MixedModePropertyItemIds.MixedModeModule),
                new SimpleInputModeNameIdAction(MixedModePropertyItemIds.MixedModeModule, 5)
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!MixedModeIsSupported(firmwareInfo))
            {
                return NoCalibrationIdsRequired;
            }

            // Calibration 7 supplies the telecoil sensitivity read by the submit action.
            return new[] { 7 };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModule, StandardTags.InputModule};
        }

        private static bool MixedModeIsSupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo mixedModeModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(WolverineMixedModedModuleNumber);
            // A missing module entry yields false before its version is read.
            return mixedModeModuleInfo != null && mixedModeModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
