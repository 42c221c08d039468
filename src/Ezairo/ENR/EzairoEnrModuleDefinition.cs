/*
 * Declares ENR module 14 for firmware whose module info reports variant 1 and a
 * version-3-compatible version. Each override first builds an EnrSupportInfo from the firmware and
 * returns the empty result when version 3 is not supported. Otherwise it consumes module 14,
 * builds properties sized to the channel count held in the variant, creates the record-data and
 * submit actions, and requires calibration id 1. The variant field packs the variant number in its
 * low six bits and the channel count minus one in bits 6 to 11.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Ezairo.ENR
{
    class EzairoEnrModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int EzairoEnrModuleNumber = 14;
        private const int EzairoEnrVariantNumber = 1;
        private const int VariantLow6BitsMask = 0x3F;
        private const int VariantHigh6BitsMask = 0xFC0;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            EnrSupportInfo enrSupportInfo = GetEnrSupportInfo(firmwareInfo);
            if (!enrSupportInfo.Version3Supported)
                return NoModulesConsumed;

            IEnumerable<int> enrModules = new[]
                                          {
                                              EzairoEnrModuleNumber
                                          };
            return enrModules;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            EnrSupportInfo enrSupportInfo = GetEnrSupportInfo(moduleDefinitionParams.FirmwareInfo);
            if (!enrSupportInfo.Version3Supported)
                return NoProperties;

            int numEnrChannels = enrSupportInfo.MaxNumEnrChannels;
            // The property set is built for version 3, with one channel entry per channel allowed
            // by the variant field.
            var itemFactory = new EnrPropertyItemFactory(EnrPropertyItemFactory.EnrVersion.Version3, numEnrChannels);
            return itemFactory.CreateProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            EnrSupportInfo enrSupportInfo = GetEnrSupportInfo(moduleDefinitionParams.FirmwareInfo);
            if (!enrSupportInfo.Version3Supported)
                return NoActions;

            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            return new EulearAction[]
                   {
                       new EzairoEnr3RecordDataAction(firmwareInfo.NumberOfFftBins, moduleDefinitionParams.RecordDataBitValuePackerFactory),
                       new EzairoEnr3SubmitAction(firmwareInfo.NumberOfFftBins, (decimal)firmwareInfo.SampleRateHz)
                   };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            EnrSupportInfo enrSupportInfo = GetEnrSupportInfo(firmwareInfo);
            if (!enrSupportInfo.Version3Supported)
                return NoCalibrationIdsRequired;

            // The required calibration id is the variant number, 1.
            return new[] {EzairoEnrVariantNumber};
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModule};
        }

        EnrSupportInfo GetEnrSupportInfo(FirmwareInfo firmwareInfo)
        {
            // The module info is null when the firmware lacks module 14. The version checks test
            // for that first, and MaxNumEnrChannels is read only after Version3Supported returns
            // true.
            return new EnrSupportInfo(firmwareInfo.GetModuleInfoIfExistsFor(EzairoEnrModuleNumber));
        }

        private class EnrSupportInfo
        {
            public EnrSupportInfo(FirmwareModuleInfo enrModuleInfo)
            {
                EnrModuleInfo = enrModuleInfo;
            }

            FirmwareModuleInfo EnrModuleInfo { get; set; }

            public bool AnyVersionSupported
            {
                get { return Version2Supported || Version3Supported; }
            }

            public bool Version2Supported
            {
                get
                {
                    // Because of short-circuiting, EnrVariant, which dereferences the module info,
                    // is read only when the info is not null.
                    return EnrModuleInfo != null
                           && EnrVariant == EzairoEnrVariantNumber
                           && EnrModuleInfo.ModuleVersion.IsWithin(1, 2);
                }
            }

            public bool Version3Supported
            {
                get
                {
                    return EnrModuleInfo  != null
                           && EnrVariant == EzairoEnrVariantNumber
                           && EnrModuleInfo.ModuleVersion.IsWithin(2, 3);
                }
            }

            public int MaxNumEnrChannels
            {
                get
                {
                    // For example, a variant of 0x1C1 masks to 0x1C0 and shifts to 7, giving 8
                    // channels, while its low six bits give variant 1. The result always lies
                    // between 1 and 64.
                    return ((EnrModuleInfo.ModuleIdentifier.Variant & VariantHigh6BitsMask) >> 6) + 1;
                }
            }

            int EnrVariant
            {
                get
                {
                    return EnrModuleInfo.ModuleIdentifier.Variant & VariantLow6BitsMask;
                }
            }
        }
    }
}
