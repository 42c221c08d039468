/*
 * Describes ENR module 13 to the framework: whether the firmware supports it, which property group
 * to build, which actions to create and which calibration IDs it needs. Support is decided from
 * the firmware's module info for module 13, using the low two bits of its variant together with
 * its module version. GetConsumedModuleNumbers, CreateProperties, CreateActions and
 * GetRequiredCalibrationIds check IsSupported first and return an empty or null result when it
 * fails. As a result, the helpers that read the module info without a null check are reached from
 * CreateProperties only for supported firmware.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Wolverine.ENR
{
    internal class WolverineEnrModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int WolverineEnrModuleNumber = 13;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            IEnumerable<int> modules = !IsSupported(firmwareInfo) ? NoModulesConsumed : new[] { WolverineEnrModuleNumber };
            return modules;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsSupported(firmwareInfo))
                return null;

            return new EnrPropertyItemFactory(GetEnrVersion(firmwareInfo), GetMaxChannels(firmwareInfo)).CreateProperties();
        }

        private static int GetMaxChannels(FirmwareInfo firmwareInfo)
        {
            var enrModuleInfo = GetEnrFirmwareModuleInfo(firmwareInfo);
            // The bits above the two variant bits hold the channel limit. A variant of 33 gives 33
            // >> 2 = 8 channels and a variant number of 33 & 3 = 1. When those bits are zero, the
            // limit becomes the firmware's FFT bin count.
            var maxChannels = enrModuleInfo.ModuleIdentifier.Variant >> 2;
            if (maxChannels == 0)
                maxChannels = firmwareInfo.NumberOfFftBins;

            return maxChannels;
        }

        private static EnrPropertyItemFactory.EnrVersion GetEnrVersion(FirmwareInfo firmwareInfo)
        {
            var moduleInfo = GetEnrFirmwareModuleInfo(firmwareInfo);
            // Variant 0 stays at version 1. Variant 1 maps to version 2 when the module version
            // passes IsWithin(1, 1), and to version 3 otherwise.
            EnrPropertyItemFactory.EnrVersion version = EnrPropertyItemFactory.EnrVersion.Version1;
            int variant = GetEnrVariantNumber(moduleInfo);
            if (variant == 1)
            {
                if (moduleInfo.ModuleVersion.IsWithin(1, 1))
                {
                    version = EnrPropertyItemFactory.EnrVersion.Version2;
                }
                else
                {
                    version = EnrPropertyItemFactory.EnrVersion.Version3;
                }
            }
            return version;
        }

        private static FirmwareModuleInfo GetEnrFirmwareModuleInfo(FirmwareInfo firmwareInfo)
        {
            return firmwareInfo.GetModuleInfoIfExistsFor(WolverineEnrModuleNumber);
        }

        private static bool IsSupported(FirmwareInfo firmwareInfo)
        {
            var moduleInfo = GetEnrFirmwareModuleInfo(firmwareInfo);
            if (moduleInfo == null)
                return false;

            int variant = GetEnrVariantNumber(moduleInfo);
            // Three combinations are accepted: variant 0 with IsWithin(1, 1), and variant 1 with
            // IsWithin(1, 1) or IsWithin(2, 2). A missing module or any other combination is
            // unsupported.
            return (variant == 0 && moduleInfo.ModuleVersion.IsWithin(1, 1))
                || (variant == 1 && moduleInfo.ModuleVersion.IsWithin(1, 1))
                || (variant == 1 && moduleInfo.ModuleVersion.IsWithin(2, 2));
        }

        private static int GetEnrVariantNumber(FirmwareModuleInfo moduleInfo)
        {
            return moduleInfo.ModuleIdentifier.Variant & 3;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsSupported(firmwareInfo))
                return NoActions;

            // The submit action receives FFT bins created from the firmware info. The record-data
            // action receives the packer factory from the parameters.
            return new EulearAction[]
            {
                new WolverineEnrSubmitAction(firmwareInfo.CreateFftBins()),
                new WolverineEnrRecordDataAction(moduleDefinitionParams.RecordDataBitValuePackerFactory)
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return IsSupported(firmwareInfo) ? new[] { 1, 2, 3, 4 } : NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModule};
        }
    }
}
