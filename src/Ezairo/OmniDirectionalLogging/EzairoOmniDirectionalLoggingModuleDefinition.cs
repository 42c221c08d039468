/*
 * Offers the module numbered by EzairoOmniDirectionalLoggingModuleNumber only when the firmware
 * info has an entry for that module and its version passes IsWithin(1, 1); otherwise each
 * firmware-dependent override returns the base class's empty result. When supported, it claims
 * that module number, builds a property group with an enabled choice and two numeric counts, and
 * supplies one read action and one write action. All three checks go through the same static
 * helper, so changing the accepted version range changes every output together.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.OmniDirectionalLogging;

namespace TorreVik.Eulear.EulearApi.Ezairo.OmniDirectionalLogging
{
    class EzairoOmniDirectionalLoggingModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// The number used both to look up the firmware module info and as the single module number
        /// reported as consumed.
        /// </summary>
        const int EzairoOmniDirectionalLoggingModuleNumber = 19; 

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsOmniDirectionalLoggingSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            var moduleNumbers = new[] { EzairoOmniDirectionalLoggingModuleNumber };
            return moduleNumbers;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsOmniDirectionalLoggingSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoProperties;
            }

            // Enabled starts at BooleanChoice.False; the two counts are created here without an
            // initial value.
            var properties = new PropertyItem[]
            {
                new ChoicePropertyItem(OmniDirectionalLoggingPropertyItemIds.Enabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False),
                new NumericPropertyItem(OmniDirectionalLoggingPropertyItemIds.OmniCount),
                new NumericPropertyItem(OmniDirectionalLoggingPropertyItemIds.DirectionalCount),
            };

            return new PropertyGroup(OmniDirectionalLoggingPropertyItemIds.OmniDirectionalLoggingModule, properties);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsOmniDirectionalLoggingSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoActions;
            }

            return new EulearAction[]
            {
                new EzairoOmniDirectionalLoggingReadAction(),
                new EzairoOmniDirectionalLoggingWriteAction(),
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.LoggingModule };
        }

        static bool IsOmniDirectionalLoggingSupported(FirmwareInfo firmwareInfo)
        {
            var firmwareModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoOmniDirectionalLoggingModuleNumber);
            // A missing module entry gives false instead of throwing, so such firmware simply gets
            // no module, properties or actions.
            return firmwareModuleInfo != null && firmwareModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
