/*
 * Declares the standby module to the framework, but only when the firmware reports module 41 at a
 * version accepted by IsWithin(1, 1); otherwise each method returns the base class's empty result.
 * When the module is supported, it claims module number 41 and supplies a property group of four
 * defaulted items. It also creates a read action and a write action, which both receive the
 * firmware's FFT bin count and sample rate. It needs no calibrations and is tagged as a global
 * module.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.Standby
{
    internal class EzairoStandbyModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Looked up in the firmware info, and reported as consumed only when supported.
        /// </summary>
        private const int EzairoStandbyModuleNumber = 41;


        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsStandbySupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> moduleNumbers = new[] { EzairoStandbyModuleNumber };
            return moduleNumbers;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsStandbySupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoProperties;
            }

            // The group starts with standby disabled, TimeThreshold_s at 5, NumberOfBeeps at 10
            // and BeepLength_ms at 28.
            PropertyItem[] properties =
            {
                new ChoicePropertyItem(PropertyItemIds.Standby.StandbyPropertyItemIds.Enabled,
                                       BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False),
                new NumericPropertyItem(PropertyItemIds.Standby.StandbyPropertyItemIds.TimeThreshold_s) { Value = 5 },
                new NumericPropertyItem(PropertyItemIds.Standby.StandbyPropertyItemIds.NumberOfBeeps) { Value = 10 },
                new NumericPropertyItem(PropertyItemIds.Standby.StandbyPropertyItemIds.BeepLength_ms) { Value = 28 }
            };
            return new PropertyGroup(PropertyItemIds.Standby.StandbyPropertyItemIds.StandbyModule, properties);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsStandbySupported(firmwareInfo))
            {
                return NoActions;
            }

            // These are read from the firmware info once, and the same two values are given to
            // both actions.
            int fftSize = firmwareInfo.NumberOfFftBins;
            int sampleRate = firmwareInfo.SampleRateHz;
            EulearAction[] actions =
            {
                new EzairoStandbyReadAction(fftSize, sampleRate),
                new EzairoStandbyWriteAction(fftSize, sampleRate)
            };
            return actions;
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
        /// True only when the firmware lists module 41 and its version passes IsWithin(1, 1). A
        /// missing module or any other version turns every member above into its empty result.
        /// </summary>
        private static bool IsStandbySupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo moduleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoStandbyModuleNumber);
            return moduleInfo != null && moduleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
