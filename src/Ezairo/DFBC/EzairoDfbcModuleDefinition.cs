/*
 * Decides from the firmware's module info whether the DFBC module, module number 7, is present in
 * a supported form. When it is, it supplies the module's property group, its two actions, its
 * consumed module number and its calibration id. Every public override except GetTags first calls
 * CreateVersionInfo, and a null result means no support, so each override then returns its own
 * empty answer. The version info holds the property item id, the offered modes, the default mode,
 * the record id used by the record-data action and whether speed exponents can be configured.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.DFBC
{
    using System;
    using System.Collections.Generic;

    using PropertyItemIds = PropertyItems.PropertyItemIds.DFBC.DfbcPropertyItemIds;
    using PropertyItemFactories = PropertyItems.PropertyItemFactories;
    using PropertyItems = PropertyItems;

    internal class EzairoDfbcModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Used both as the module number looked up in the firmware info and as the calibration id
        /// returned by GetRequiredCalibrationIds.
        /// </summary>
        private const int DfbcModuleNumber = 7;

        /// <summary>
        /// Default fast and slow speed exponents, offered only when the firmware allows
        /// configurable exponents; both lie inside the 6 to 16 range that EzairoDfbcSubmitCommand
        /// checks before sending.
        /// </summary>
        internal static readonly decimal FastModeSpeedDefault = 8;
        internal static readonly decimal SlowModeSpeedDefault = 12;

        #region moduleDefinition Methods
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            var versionInfo = CreateVersionInfo(firmwareInfo);
            if (versionInfo != null)
            {
                IEnumerable<int> consumedModules = new[] { DfbcModuleNumber };
                return consumedModules;
            }

            return NoModulesConsumed;
        }

        public override PropertyItems.PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var versionInfo = CreateVersionInfo(moduleDefinitionParams.FirmwareInfo);
            if (versionInfo == null)
            {
                return null;
            }

            // The pair of speed defaults is passed only when exponents are configurable; otherwise
            // the factory receives null.
            var dfbcPropertyItemFactory = new PropertyItemFactories.DfbcPropertyItemFactory(
                versionInfo.ModulePropertyItemId,
                versionInfo.AvailableModes,
                versionInfo.DefaultMode,
                versionInfo.ConfigurableSpeedExponent ? Tuple.Create(FastModeSpeedDefault, SlowModeSpeedDefault) : null);
            var properties = dfbcPropertyItemFactory.CreateProperties();

            return properties;
        }

        /// <summary>
        /// Returns null when module 7 is absent, when its identifier variant is not 1, or when its
        /// version fails IsWithin(1, 2); otherwise all six DFBC modes are offered, with fast strong
        /// DFBC as the default.
        /// </summary>
        private static PropertyItemFactories.DfbcVersionInfo CreateVersionInfo(FirmwareInfo firmwareInfo)
        {
            var dfbcModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(DfbcModuleNumber);

            if (dfbcModuleInfo == null)
            {
                return null;
            }

            if (dfbcModuleInfo.ModuleIdentifier.Variant == 1)
            {
                if (dfbcModuleInfo.ModuleVersion.IsWithin(1, 2))
                {
                    // RecordId 0x14 is the fitting-table record id later handed to
                    // EzairoDfbcRecordDataAction; ConfigurableSpeedExponent comes from a second
                    // version check, IsWithin(7, 2).
                    var info = new PropertyItemFactories.DfbcVersionInfo
                    {
                        ModulePropertyItemId = PropertyItemIds.DfbcModule,
                        RecordId = 0x14,
                        AvailableModes = new[]
                            {
                                PropertyItems.Choices.DfbcModeChoice.FastStrongDfbc,
                                PropertyItems.Choices.DfbcModeChoice.SlowStrongDfbc,
                                PropertyItems.Choices.DfbcModeChoice.FastWeakDfbc,
                                PropertyItems.Choices.DfbcModeChoice.SlowWeakDfbc,
                                PropertyItems.Choices.DfbcModeChoice.FastFbc,
                                PropertyItems.Choices.DfbcModeChoice.SlowFbc,
                            },
                        DefaultMode = PropertyItems.Choices.DfbcModeChoice.FastStrongDfbc,
                        ConfigurableSpeedExponent = dfbcModuleInfo.ModuleVersion.IsWithin(7, 2)
                };
                    return info;
                }
            }

            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            var dfbcVersionInfo = CreateVersionInfo(firmwareInfo);
            if (dfbcVersionInfo == null)
            {
                return NoActions;
            }

            var recordId = dfbcVersionInfo.RecordId;

            // The record-data action stores settings under the version's record id. The submit
            // action needs the sample rate from the firmware's FFT bins to turn the bulk delay in
            // microseconds into a DSP word.
            return new List<EulearAction>
                       {
                           new EzairoDfbcRecordDataAction(recordId),
                           new EzairoDfbcSubmitAction(firmwareInfo.CreateFftBins().SampleRateHz),
                       };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            // A fresh list is returned, holding the module number only when CreateVersionInfo
            // finds support.
            var requiredCalIds = new List<int>();

            if (CreateVersionInfo(firmwareInfo) != null)
            {
                requiredCalIds.Add(DfbcModuleNumber);
            }

            return requiredCalIds;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }
        #endregion
    }
}
