/*
 * Declares the noise/quiet logging module, number 18, to the framework, but only when the firmware
 * reports that module with a version accepted by IsWithin(1, 1). Each firmware-dependent member
 * calls IsNoiseQuietLoggingSupported first and returns the base class's empty result when it
 * fails. Otherwise it claims module 18, builds a property group holding an Enabled choice plus
 * NoiseCount and QuietCount numbers, and supplies the read and write actions that move those three
 * values to and from the device.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseQuietLogging;

namespace TorreVik.Eulear.EulearApi.Ezairo.NoiseQuietLogging
{
    internal class EzairoNoiseQuietLoggingModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Used both for the firmware lookup and as the claimed module number, which keeps the two
        /// in step.
        /// </summary>
        private const int EzairoNoiseQuietLoggingModuleNumber = 18;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return
                !IsNoiseQuietLoggingSupported(firmwareInfo) ? NoModulesConsumed : new[] { EzairoNoiseQuietLoggingModuleNumber };
        }

        /// <summary>
        /// The read and write actions find Enabled, NoiseCount and QuietCount by these same ids, so
        /// renaming or dropping one here breaks them. Enabled starts as BooleanChoice.False.
        /// </summary>
        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            return
                !IsNoiseQuietLoggingSupported(moduleDefinitionParams.FirmwareInfo)
                    ? NoProperties
                    : new PropertyGroup(NoiseQuietLoggingPropertyItemIds.NoiseQuietLoggingModule,
                                        new PropertyItem[]
                                            {
                                                new ChoicePropertyItem(
                                                    NoiseQuietLoggingPropertyItemIds.Enabled,
                                                    BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False),
                                                new NumericPropertyItem(
                                                    NoiseQuietLoggingPropertyItemIds.NoiseCount),
                                                new NumericPropertyItem(
                                                    NoiseQuietLoggingPropertyItemIds.QuietCount),
                                            });
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            return
                !IsNoiseQuietLoggingSupported(moduleDefinitionParams.FirmwareInfo)
                    ? NoActions
                    : new EulearAction[]
                          {
                              new EzairoNoiseQuietLoggingReadAction(),
                              new EzairoNoiseQuietLoggingWriteAction(),
                          };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return NoCalibrationIdsRequired;
        }

        /// <summary>
        /// Returns the logging tag whether or not the firmware supports the module, unlike the
        /// firmware-dependent members above.
        /// </summary>
        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.LoggingModule };
        }

        /// <summary>
        /// A null module info counts as unsupported, and the version is tested only once the module
        /// is known to be present.
        /// </summary>
        private static bool IsNoiseQuietLoggingSupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo firmwareModuleInfo =
                firmwareInfo.GetModuleInfoIfExistsFor(EzairoNoiseQuietLoggingModuleNumber, 0);
            return firmwareModuleInfo != null && firmwareModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
