/*
 * Builds the Ezairo noise generator module description, but only for firmware whose module 20
 * entry is variant 2 and passes the version check IsWithin(1, 1). Every public member except
 * GetTags first builds a NoiseGeneratorSupportInfo from the firmware info. When Variant2Supported
 * is false, those members return the base class's empty results: no consumed module, properties,
 * actions or calibration. When it is true, the definition claims module 20 and builds a fixed
 * property tree with defaults, two actions and calibration id 1. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseGenerator;

namespace TorreVik.Eulear.EulearApi.Ezairo.NoiseGenerator
{
    internal class EzairoNoiseGeneratorModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Firmware module number used both for the support lookup and as the consumed module, so
        /// GetConsumedModuleNumbers and GetNoiseGeneratorSupportInfo stay in step through this one
        /// constant.
        /// </summary>
        private const int EzairoNoiseGeneratorModuleNumber = 20;
        /// <summary>
        /// Module variant that Variant2Supported requires; any other variant of module 20 leaves
        /// every member except GetTags empty.
        /// </summary>
        private const int EzairoNoiseGeneratorVar2 = 2;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!GetNoiseGeneratorSupportInfo(firmwareInfo).Variant2Supported)
                return NoModulesConsumed;
            return new[] {EzairoNoiseGeneratorModuleNumber};
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!GetNoiseGeneratorSupportInfo(moduleDefinitionParams.FirmwareInfo).Variant2Supported)
                return NoProperties;
            return CreateVar2Properties();
        }

        /// <summary>
        /// The record-data action takes the bit value packer factory from the params, while the
        /// submit action takes no arguments.
        /// </summary>
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!GetNoiseGeneratorSupportInfo(moduleDefinitionParams.FirmwareInfo).Variant2Supported)
                return NoActions;
            return new EulearAction[]
            {
                new EzairoNoiseGeneratorVar2RecordDataAction(moduleDefinitionParams.RecordDataBitValuePackerFactory),
                new EzairoNoiseGeneratorVar2SubmitAction()
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            // Not all modules require calibrations to be submitted, so we only add it in when the required variant is supported
            if (!GetNoiseGeneratorSupportInfo(firmwareInfo).Variant2Supported)
                return NoCalibrationIdsRequired;
            return new[] {1};
        }

        /// <summary>
        /// Unlike the other members, the tag is returned whatever the firmware supports.
        /// </summary>
        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModule};
        }

        /// <summary>
        /// Builds one group holding the enabled and external-audio-muted flags, both defaulting to
        /// False, and a level defaulting to 45. It then adds two filter response choices, both
        /// defaulting to Flat, each followed by its own custom tap group. The default level sits
        /// inside the 0 to 80 range that EzairoNoiseGeneratorVar2Calculator.Validate checks.
        /// </summary>
        private PropertyGroup CreateVar2Properties()
        {
            var items = new PropertyItem[]
            {
                new ChoicePropertyItem(
                    NoiseGeneratorPropertyItemIds.Enabled,
                    BooleanChoice.AllChoices.Cast<Choice>(),
                    BooleanChoice.False),
                new ChoicePropertyItem(
                    NoiseGeneratorPropertyItemIds.ExternalAudioMuted,
                    BooleanChoice.AllChoices.Cast<Choice>(),
                    BooleanChoice.False),
                new NumericPropertyItem(
                    NoiseGeneratorPropertyItemIds.Level_dBSPL) {Value = 45},
                new ChoicePropertyItem(
                    NoiseGeneratorPropertyItemIds.FilterResponse,
                    NoiseGeneratorFilterResponseChoice.AllChoices.Cast<Choice>(),
                    NoiseGeneratorFilterResponseChoice.Flat),
                new PropertyGroup(
                    NoiseGeneratorPropertyItemIds.CustomFilterTaps, CreateCustomFilterTapProperties()),
                new ChoicePropertyItem(
                    NoiseGeneratorPropertyItemIds.FilterResponse2,
                    NoiseGeneratorFilterResponseChoice.AllChoices.Cast<Choice>(),
                    NoiseGeneratorFilterResponseChoice.Flat),
                new PropertyGroup(
                    NoiseGeneratorPropertyItemIds.CustomFilterTaps2, CreateCustomFilterTapProperties())
            };
            return new PropertyGroup(NoiseGeneratorPropertyItemIds.NoiseGeneratorModule, items);
        }

        /// <summary>
        /// Called once per tap group, so the two groups never share item instances. Items run B0,
        /// B1, B2, A1, A2, the order GetFilterTapsWords takes its taps, and no initial Value is set
        /// here.
        /// </summary>
        private IEnumerable<PropertyItem> CreateCustomFilterTapProperties()
        {
            return new PropertyItem[]
            {
                new NumericPropertyItem(NoiseGeneratorPropertyItemIds.CustomFilterTapB0),
                new NumericPropertyItem(NoiseGeneratorPropertyItemIds.CustomFilterTapB1),
                new NumericPropertyItem(NoiseGeneratorPropertyItemIds.CustomFilterTapB2),
                new NumericPropertyItem(NoiseGeneratorPropertyItemIds.CustomFilterTapA1),
                new NumericPropertyItem(NoiseGeneratorPropertyItemIds.CustomFilterTapA2)
            };
        }

        private NoiseGeneratorSupportInfo GetNoiseGeneratorSupportInfo(FirmwareInfo firmwareInfo)
        {
            return new NoiseGeneratorSupportInfo(
                firmwareInfo.GetModuleInfoIfExistsFor(EzairoNoiseGeneratorModuleNumber));
        }

        private class NoiseGeneratorSupportInfo
        {
            public NoiseGeneratorSupportInfo(FirmwareModuleInfo noiseGeneratorModuleInfo)
            {
                NoiseGeneratorModuleInfo = noiseGeneratorModuleInfo;
            }

            private FirmwareModuleInfo NoiseGeneratorModuleInfo { get; set; }

            public bool Variant2Supported
            {
                get
                {
                    // The null check comes first and short-circuits, so firmware without module 20
                    // yields false instead of dereferencing null; variant and version must both
                    // match.
                    return NoiseGeneratorModuleInfo != null &&
                           NoiseGeneratorModuleInfo.ModuleIdentifier.Variant == EzairoNoiseGeneratorVar2 &&
                           NoiseGeneratorModuleInfo.ModuleVersion.IsWithin(1, 1);
                }
            }
        }
    }
}
