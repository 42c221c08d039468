/*
 * Describes the MFI global module to the framework, with everything gated on whether the firmware
 * info holds module information for module 66. When it does, the definition claims that module
 * number, supplies a property group of ten MFI settings with defaults, and exposes one read and
 * one write action. When it does not, each of these returns its empty placeholder, so no MFI
 * properties or actions appear. No calibration IDs are required in either case, and the module
 * carries the global-module tag.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Ezairo.MFI
{
    internal class EzairoMfiModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Used both as the consumed module number and as the lookup key in IsMfiSupported, so
        /// changing it moves the gate as well.
        /// </summary>
        internal const int EzairoMfiModuleNumber = 66;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsMfiSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }
            IEnumerable<int> mfiModuleNumber = new[] { EzairoMfiModuleNumber };
            return mfiModuleNumber;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsMfiSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoProperties;
            }
            // Defaults are all flags False, side Left, mic level 0 dB, mic-mix attenuation -21 dB
            // and phone-call program index 7. The -21 dB default equals table setting 0x00, which
            // the read action also reports with MicMixAttenuationEnabled False, so these defaults
            // match what a device holding setting 0x00 reads back as.
            var mfiModule = new PropertyItem[]
                                {
                                    new ChoicePropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.Enabled, BooleanChoice.AllChoices, BooleanChoice.False),
                                    new ChoicePropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.BinauralProgramSyncEnabled, BooleanChoice.AllChoices, BooleanChoice.False),
                                    new ChoicePropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.BinauralVolumeSyncEnabled, BooleanChoice.AllChoices, BooleanChoice.False),
                                    new NumericPropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.PairingVersionIdentifierPart1){Value = 0},
                                    new NumericPropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.PairingVersionIdentifierPart2){Value = 0},
                                    new ChoicePropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.DeviceSide, DeviceSideChoice.AllChoices, DeviceSideChoice.Left),
                                    new NumericPropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.StreamingDefaultMicLevel_dB){Value = 0},
                                    new NumericPropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.StreamingInputMicMixAttenuation_dB){Value = ((decimal)-21.0)},
                                    new ChoicePropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.MicMixAttenuationEnabled, BooleanChoice.AllChoices, BooleanChoice.False),
                                    new NumericPropertyItem(PropertyItemIds.MFI.MfiPropertyItemIds.StreamingPhoneCallProgramIndex){Value = 7},
                                };
            return new PropertyGroup(PropertyItemIds.MFI.MfiPropertyItemIds.MfiModule, mfiModule);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsMfiSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoActions;
            }
            return new EulearAction[] { new EzairoMfiReadAction(), new EzairoMfiWriteAction() };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.GlobalModule };
        }

        /// <summary>
        /// Shared gate for the consumed-modules, properties and actions methods; a null module info
        /// means all three return their empty results. A null firmwareInfo throws here, because a
        /// method is called on it.
        /// </summary>
        private static bool IsMfiSupported(FirmwareInfo firmwareInfo)
        {
            return firmwareInfo.GetModuleInfoIfExistsFor(EzairoMfiModuleNumber, 0) != null;
        }

    }
}
