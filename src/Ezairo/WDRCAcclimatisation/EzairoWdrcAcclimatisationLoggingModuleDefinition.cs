/*
 * Declares the WDRC acclimatisation logging module, but only when the firmware reports module
 * number 0x2A with a version that passes IsWithin(1, 1). Without that module, consumed modules,
 * properties and actions all come back as the base-class empty values. When it is present, it
 * defines the Enabled, AdaptionTime_s and CurrentPercentLevel properties. It also creates a read
 * and a write action, both given the firmware's logging period in minutes.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using BasePropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation.WdrcAcclimatisationLoggingPropertyItemIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    internal class EzairoWdrcAcclimatisationLoggingModuleDefinition : BaseModuleDefinitionImpl
    {
        const int EzairoWdrcAcclimatisationModuleNumber = 0x2A;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsWdrcAcclimatisationSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> moduleNumbers = new int[]{EzairoWdrcAcclimatisationModuleNumber};
            return moduleNumbers;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsWdrcAcclimatisationSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoProperties;
            }

            // Defaults are Enabled false, an adaption time of 806400 and a current level of 0. The
            // read action later overwrites these ids under the LoggingModules group.
            PropertyItem[] propertyItems = new PropertyItem[]
            {
                new ChoicePropertyItem(BasePropertyItemIds.Enabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False),
                new NumericPropertyItem(BasePropertyItemIds.AdaptionTime_s){Value=806400},
                new NumericPropertyItem(BasePropertyItemIds.CurrentPercentLevel){Value=0},
            };

            return new PropertyGroup(BasePropertyItemIds.WdrcAcclimatisationLoggingModule, propertyItems);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsWdrcAcclimatisationSupported(firmwareInfo))
            {
                return NoActions;
            }
            // Both actions are given the same LoggingPeriodMinutes, so reads and writes convert
            // time with one shared period.
            return new EulearAction[]
            {
                new EzairoWdrcAcclimatisationLoggingReadAction(firmwareInfo.LoggingPeriodMinutes),
                new EzairoWdrcAcclimatisationLoggingWriteAction(firmwareInfo.LoggingPeriodMinutes),
            };
        }

        /// <summary>
        /// No calibration is needed, whether or not the module is supported.
        /// </summary>
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.LoggingModule };
        }

        private static bool IsWdrcAcclimatisationSupported(FirmwareInfo firmwareInfo)
        {
            // Looks up instance 0 of the module. A missing entry yields null, which is treated as
            // unsupported rather than throwing.
            FirmwareModuleInfo firmwareModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoWdrcAcclimatisationModuleNumber, 0);
            return (null == firmwareModuleInfo) ? false : firmwareModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
