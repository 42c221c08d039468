/*
 * Decides from the firmware table whether the WNR module is present and in which variant. The
 * module definition then offers matching properties, actions and calibration needs. The same
 * module number is used for both variants, and the variant field plus a version check on module
 * info select the branch. Variant 0 gets one fixed property set and action pair. Variant 1 also
 * depends on whether the advanced option is enabled, which swaps in preset-based properties and an
 * extra set-to-preset action. When neither variant matches, each override returns the base class's
 * empty result.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    using System.Collections.Generic;
    using System.Linq;
    using EulearApi.PropertyItems;
    using EulearApi.PropertyItems.PropertyItemFactories;

    internal class EzairoWnrModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Module number used to look up WNR info in the firmware table and reported as consumed.
        /// </summary>
        private const int WnrModuleNumber = 0x25;

        private const int WnrVariant0Number = 0;

        private const int WnrVariant1Number = 1;

        /// <summary>
        /// The module number is claimed only when a supported variant is present, so unsupported
        /// firmware leaves it unconsumed.
        /// </summary>
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            var supportInfo = CreateWnrSupportInfo(firmwareInfo);
            if (!supportInfo.AnyVersionSupported)
            {
                return NoModulesConsumed;
            }

            return new[] { WnrModuleNumber };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            var supportInfo = CreateWnrSupportInfo(firmwareInfo);

            if (supportInfo.Variant0Supported)
            {
                return new WnrPropertyItemFactory().CreateWnrProperties();
            }
            else if (supportInfo.Variant1Supported)
            {
                if (moduleDefinitionParams.Options.Contains(StandardOptions.WnrAdvancedOption))
                {
                    // Advanced properties start from the Medium suppression preset, which is
                    // worked out for this firmware's FFT bin count and sample rate.
                    var preset = WnrPresets.GetPresetFor(PropertyItems.Choices.WnrSuppressionStrengthChoice.Medium, firmwareInfo.NumberOfFftBins, firmwareInfo.SampleRateHz);
                    return new WnrPropertyItemFactory().CreateWnr2AdvancedProperties(preset);
                }
                else
                {
                    return new WnrPropertyItemFactory().CreateWnr2Properties();
                }
            }

            return NoProperties;
        }

        /// <summary>
        /// The actions follow the same variant and option branches as CreateProperties, so
        /// properties and actions always match.
        /// </summary>
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            var supportInfo = CreateWnrSupportInfo(firmwareInfo);
            var bins = firmwareInfo.NumberOfFftBins;
            var sampleRate = firmwareInfo.SampleRateHz;

            if (supportInfo.Variant0Supported)
            {
                return new EulearAction[] { new EzairoWnrVar0RecordDataAction(), new EzairoWnrVar0SubmitAction(bins, sampleRate) };
            }
            else if (supportInfo.Variant1Supported)
            {
                if (moduleDefinitionParams.Options.Contains(StandardOptions.WnrAdvancedOption))
                {
                    // The advanced set also gets the program count so the preset action can cover
                    // every program.
                    return new EulearAction[] { new EzairoWnrVar1AdvancedRecordDataAction(bins, sampleRate, moduleDefinitionParams.RecordDataBitValuePackerFactory), new EzairoWnrVar1AdvancedSubmitAction(bins, sampleRate), new EzairoWnrVar1AdvancedSetValuesToPresetAction(bins, sampleRate, firmwareInfo.NumPrograms) };
                }
                else
                {
                    return new EulearAction[] { new EzairoWnrVar1RecordDataAction(moduleDefinitionParams.RecordDataBitValuePackerFactory), new EzairoWnrVar1SubmitAction(bins, sampleRate) };
                }
            }

            return NoActions;
        }

        /// <summary>
        /// Variant 0 needs calibration ids 1 and 2, and variant 1 needs only id 1.
        /// </summary>
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            var supportInfo = CreateWnrSupportInfo(firmwareInfo);

            if (supportInfo.Variant0Supported)
            {
                return new[] { 1, 2 };
            }
            else if (supportInfo.Variant1Supported)
            {
                return new[] { 1 };
            }
            else if (supportInfo.AnyVersionSupported)
            {
                return new[] { 1 };
            }

            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }

        /// <summary>
        /// Module info is looked up on every call, and the null checks below treat an absent module
        /// as unsupported.
        /// </summary>
        private static WnrSupportInfo CreateWnrSupportInfo(FirmwareInfo firmwareInfo)
        {
            return new WnrSupportInfo(firmwareInfo.GetModuleInfoIfExistsFor(WnrModuleNumber));
        }

        /// <summary>
        /// Turns one firmware module entry into the variant flags that the definition branches on.
        /// </summary>
        internal class WnrSupportInfo
        {
            public WnrSupportInfo(FirmwareModuleInfo wnrModuleInfo)
            {
                WnrModuleInfo = wnrModuleInfo;
            }

            private FirmwareModuleInfo WnrModuleInfo { get; set; }

            public bool AnyVersionSupported
            {
                get
                {
                    return Variant0Supported || Variant1Supported;
                }
            }

            public bool Variant0Supported
            {
                get
                {
                    // Variant 0 needs the module to be present, to have variant field 0, and to
                    // pass IsWithin(1, 1) on its version.
                    return WnrModuleInfo != null && WnrModuleInfo.ModuleIdentifier.Variant == WnrVariant0Number && WnrModuleInfo.ModuleVersion.IsWithin(1, 1);
                }
            }

            public bool Variant1Supported
            {
                get
                {
                    return WnrModuleInfo != null && WnrModuleInfo.ModuleIdentifier.Variant == WnrVariant1Number && WnrModuleInfo.ModuleVersion.IsWithin(1, 1);
                }
            }
        }
    }
}
