/*
 * Decides from a firmware's module list whether it carries one recognised CAS implementation and,
 * if so, supplies that implementation's properties, actions, module number and calibration IDs.
 * Every public override first calls GetCasSupportInfo. That method matches the known
 * implementation IDs against the firmware's modules and builds a support info through the matching
 * factory delegate. Nothing is cached, so each call repeats the lookup. When no version is
 * supported, each override returns its empty result instead of going further.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PropertyItems;
    using Utilities;

    internal class EzairoCasModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Maps a firmware module ID to a factory that turns that module's info into a support
        /// description; its keys are the only module IDs this definition recognises.
        /// </summary>
        private readonly IReadOnlyDictionary<int, Func<FirmwareModuleInfo, EzairoCasSupportInfo>> knownImplementationInfos;

        public EzairoCasModuleDefinition(IReadOnlyDictionary<int, Func<FirmwareModuleInfo, EzairoCasSupportInfo>> knownCasImplementationInfos)
        {
            this.knownImplementationInfos = knownCasImplementationInfos;
        }

        private EzairoCasSupportInfo GetCasSupportInfo(FirmwareInfo firmwareInfo)
        {
            // Filter on match to known IDs
            var casModuleIds = this.knownImplementationInfos.Keys.Intersect(firmwareInfo.ModuleInfoDictionary.Keys);

            // If no known ID appears in the firmware, CAS is treated as absent and the null
            // support info is returned rather than an exception, so callers test
            // IsAnyVersionSupported instead of catching.
            if (!casModuleIds.Any())
            {
                return EzairoCasSupportInfo.NullSupportInfo;
            }

            try
            {
                // Now split on CAS Versions
                var casModuleId = casModuleIds.Single();
                var casSpecificationInfo = this.knownImplementationInfos[casModuleId];
                return casSpecificationInfo(firmwareInfo.ModuleInfoDictionary[casModuleId]);
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException("Firmware contains multiple modules which appear to support the Common Amplifier Specification");
            }
        }

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            EzairoCasSupportInfo supportInfo = this.GetCasSupportInfo(firmwareInfo);
            
            if (!supportInfo.IsAnyVersionSupported)
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> moduleNumber = new[] { supportInfo.ModuleNumber };
            return moduleNumber;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            EzairoCasSupportInfo casInfo = this.GetCasSupportInfo(firmwareInfo);
            if (!casInfo.IsAnyVersionSupported)
            {
                // Unlike the other overrides, which return empty sentinels, this one returns null
                // when no version is supported.
                return null;
            }

            var fftBins = firmwareInfo.CreateFftBins();
            var propertyItemFactory =
                new PropertyItems.PropertyItemFactories.CasPropertyItemFactory(fftBins, true, false, casInfo.IsMinGainsSupported, true, casInfo.IsWapSupported, casInfo.IsChannelsSupported, casInfo.IsWapSupported);
            return propertyItemFactory.CreateProperties(casInfo.ExpectedModuleName);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            EzairoCasSupportInfo casInfo = this.GetCasSupportInfo(firmwareInfo);
            if (!casInfo.IsAnyVersionSupported)
            {
                return NoActions;
            }

            var baseCommandNumber = casInfo.BaseCommandNumber;
            var fftBins = firmwareInfo.CreateFftBins();
            bool overrideWapNoiseThresholdChannels = casInfo.ShouldOverrideWapNoiseThresholdChannels;

            // The submit, record data and input level actions are always present for a supported
            // version, and all take the same base command number and bin layout from the support
            // info and firmware.
            var casActions = new List<EulearAction>
            {
                new EzairoCasSubmitAction(casInfo.ExpectedModuleName, baseCommandNumber, fftBins, overrideWapNoiseThresholdChannels),
                new EzairoCasRecordDataAction(casInfo.RecordId, casInfo.ExpectedModuleName, fftBins, moduleDefinitionParams.RecordDataBitValuePackerFactory),
                new EzairoCasReadInstantaneousInputLevelsAction(baseCommandNumber, fftBins.NumberOfBins, firmwareInfo.NumPrograms)
            };

            // The two SNR read actions build the same device command number and are added only
            // when the version reports SNR estimation.
            if (casInfo.IsSnrEstimationSupported)
            {
                casActions.Add(new EzairoCasReadSnrEstimateAction(baseCommandNumber));
                casActions.Add(new EzairoCasReadSnrEstimateRawAction(baseCommandNumber));
            }

            return casActions;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            var casInfo = this.GetCasSupportInfo(firmwareInfo);
            if (!casInfo.IsAnyVersionSupported)
            {
                return NoCalibrationIdsRequired;
            }

            // Both calibrations are required whenever any version is supported; the input level
            // action reads the Scheme2 front input calibration when it runs.
            var requiredCalibrationIds = new[]
            {
                (int)CalibrationId.Scheme2OutputCompensatedMaxPower,
                (int)CalibrationId.Scheme2FrontInput,
            };

            return requiredCalibrationIds;
        }
    }
}
