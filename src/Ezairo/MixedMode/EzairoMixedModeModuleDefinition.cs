/*
 * Gates the mixed-mode module on the firmware. Only when the firmware reports module 9, variant 0,
 * in a version accepted by IsWithin(1, 1) does this class claim the module number, build the
 * property group, create the four actions and require calibration ids 5 and 6. Otherwise each of
 * those methods returns its empty result. Each method repeats the support check on its own, so
 * they agree for the same firmware. GetTags is the only method that ignores support.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.MixedMode
{
    using System.Collections.Generic;
    using System.Linq;

    using PropertyItems;
    using PropertyItems.Choices;

    using static PropertyItems.PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds;
    using static PropertyItems.PropertyItemIds.MixedMode.MixedModePropertyItemIds;

    /// <summary>
    /// Mixed mode module definition.
    /// </summary>
    internal class EzairoMixedModeModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int EzairoMixedModeModuleNumber = 9;
        private const int EzairoMixedModeVar0 = 0;

        /// <inheritdoc />
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            // Without supported firmware, no module number is claimed.
            if (!IsMixedModeSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> moduleNumbers = new[]
            { EzairoMixedModeModuleNumber };
            return moduleNumbers;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsMixedModeSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoProperties;
            }

            // The defaults are a mic input scale of -6 dB and the FrontAndTelecoil mode. The
            // record data action stores the scale as value + 50, so the default encodes as 44.
            var mixedModeModuleProperties = new PropertyItem[]
            {
                new NumericPropertyItem(MicInputScale_dB)
                {
                    Value = -6,
                },
                new ChoicePropertyItem(
                    MixedMode, 
                    MixedModeChoice.AllChoices.Cast<Choice>(), 
                    MixedModeChoice.FrontAndTelecoil)
            };

            var mixedMode = new PropertyGroup(MixedModeModule, mixedModeModuleProperties);
            return mixedMode;
        }

        /// <inheritdoc />
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsMixedModeSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoActions;
            }

            // These actions are created only for supported firmware, so the gain, naming, record
            // and submit behaviour exists only then.
            return new EulearAction[]
                {
                    new EzairoMixedModeVar0InputModeNameIdAction(), 
                    new EzairoMixedModeVar0GainAdjustAction(), 
                    new EzairoMixedModeVar0RecordDataAction(), 
                    new EzairoMixedModeVar0SubmitAction(),
                };
        }

        /// <inheritdoc />
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!IsMixedModeSupported(firmwareInfo))
            {
                return NoCalibrationIdsRequired;
            }

            return new int[] { 5, 6 };
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetTags()
        {
            // The tags are returned whether or not the firmware supports the module.
            return new[]
                       {
                           StandardTags.ProgramModule, 
                           StandardTags.InputModule,
                       };
        }

        private static bool IsMixedModeSupported(FirmwareInfo firmwareInfo)
        {
            var mixedModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoMixedModeModuleNumber, EzairoMixedModeVar0);

            // Missing module info yields false before the version is examined.
            return mixedModuleInfo != null && mixedModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
