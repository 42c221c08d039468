/*
 * Describes the ADRO program module to the framework: whether the firmware carries a compatible
 * module 2, and which properties, actions and calibration ids go with it. Each public override
 * except GetTags first runs IsSupported on the firmware info and returns an empty or null result
 * when it fails. The variant's value-8 bit and the version's Update field decide which optional
 * property sets the factory adds.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;
using CAS = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    class WolverineAdroModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int WolverineAdroModuleNumber = 2;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsSupported(firmwareInfo))
                return NoModulesConsumed;
            return new[] {WolverineAdroModuleNumber};
        }


        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            // Unlike the other overrides, this one returns null rather than an empty value for
            // unsupported firmware, so callers must check for null.
            if (!IsSupported(firmwareInfo))
                return null;
            var adroFirmwareInfo = GetAdroFirmwareModuleInfo(firmwareInfo);
            return
                new CasPropertyItemFactory(firmwareInfo.CreateFftBins(), true, true,
                    HasMinGainsAndLoudDetect(adroFirmwareInfo), false,
                    HasAdaptiveParameters(adroFirmwareInfo), false, false).CreateProperties(CAS.CasPropertyItemIds.AdroModule);

        }

        private bool HasMinGainsAndLoudDetect(FirmwareModuleInfo firmwareModuleInfo)
        {
            // Tests the value-8 bit of the variant; for example variants 9 and 12 pass, while 7
            // does not.
            return (firmwareModuleInfo.ModuleIdentifier.Variant & 8) > 0;
        }

        private bool HasAdaptiveParameters(FirmwareModuleInfo firmwareModuleInfo)
        {
            // Adaptive properties are added only when the module version's Update is 2 or more.
            return firmwareModuleInfo.ModuleVersion.Update >= 2;
        }

        private FirmwareModuleInfo GetAdroFirmwareModuleInfo(FirmwareInfo firmwareInfo)
        {
            // IsSupported checks this lookup for null before reading anything from it.
            return firmwareInfo.GetModuleInfoIfExistsFor(WolverineAdroModuleNumber);
        }

        private bool IsSupported(FirmwareInfo firmwareInfo)
        {
            var adroInfo = GetAdroFirmwareModuleInfo(firmwareInfo);
            if (adroInfo == null)
                return false;
            var hasMinGainsAndLoudDetect = HasMinGainsAndLoudDetect(adroInfo);
            // Taken together, the first two checks accept any variant when the version is within
            // (1, 1); a version within (4, 2) qualifies only when the 8 bit is set.
            if (!hasMinGainsAndLoudDetect && adroInfo.ModuleVersion.IsWithin(1, 1))
                return true;
            if (hasMinGainsAndLoudDetect && adroInfo.ModuleVersion.IsWithin(1, 1))
                return true;
            return hasMinGainsAndLoudDetect&& adroInfo.ModuleVersion.IsWithin(4, 2);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsSupported(firmwareInfo))
                return NoActions;
            var adroInfo = GetAdroFirmwareModuleInfo(firmwareInfo);
            var fftBins = firmwareInfo.CreateFftBins();
            // All eight actions share the FftBins created above; only the submit action also
            // receives the module variant.
            return new EulearAction[]
            {
                new WolverineAdroSubmitAction(fftBins,adroInfo.ModuleIdentifier.Variant),
                new WolverineAdroRecordDataAction(fftBins,moduleDefinitionParams.RecordDataBitValuePackerFactory),
                new WolverineAdroReadMolGainsAction(fftBins),
                new WolverineAdroReadComfortEstimatesAction(fftBins),
                new WolverineAdroReadAudibilityEstimatesAction(fftBins),
                new WolverineAdroReadGainsAction(fftBins),
                new WolverineAdroReadInstantaneousMagnitudesAction(fftBins),
                new WolverineAdroReadInstantaneousInputLevelsAction(fftBins)
            };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModule};
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!IsSupported(firmwareInfo))
                return NoCalibrationIdsRequired;
            // These ids are returned in this order, and only for supported firmware.
            return new[]
            {
                1,
                3,
                2,
                4
            };
        }


    }
}
