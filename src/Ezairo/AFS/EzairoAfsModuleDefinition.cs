/*
 * Declares the AFS program module for firmware that reports module number 10, variant 0. Each
 * member first asks GetAfsSupportInfo what the firmware supports. If there is no matching module
 * info, or the version fails both checks, it reports no consumed modules, no properties and no
 * actions. Otherwise the version 2 check decides between the version 2 properties and actions and
 * the version 1 ones, with version 2 taking precedence. The property factory and the submit
 * actions both take the firmware's sample rate, converted to decimal, and its FFT bin count. No
 * calibration IDs are required in any case.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.AFS
{
    internal class EzairoAfsModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int AfsModuleNumber = 10;
        private const int AfsVariantNumber = 0;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!GetAfsSupportInfo(firmwareInfo).AnyVersionSupported)
            {
                return NoModulesConsumed;
            }

            return new[] { AfsModuleNumber };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var afsSupportInfo = GetAfsSupportInfo(moduleDefinitionParams.FirmwareInfo);

            if (!afsSupportInfo.AnyVersionSupported)
            {
                return NoProperties;
            }

            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;

            // FftBins is built from the firmware's sample rate and bin count, so the property
            // definitions follow the connected firmware.
            var afsPropertyItemFactory = new AfsPropertyItemFactory(new FftBins((decimal) firmwareInfo.SampleRateHz, firmwareInfo.NumberOfFftBins));

            // Checked before the version 1 path, so firmware that passes both checks gets the
            // version 2 properties.
            if (afsSupportInfo.Version122Supported)
            {
                return afsPropertyItemFactory.CreateVersion2Properties();
            }

            return afsPropertyItemFactory.CreateProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            var afsSupportInfo = GetAfsSupportInfo(firmwareInfo);

            if (!afsSupportInfo.AnyVersionSupported)
            {
                return NoActions;
            }

            // Uses the same version test as CreateProperties, so the record, submit and property
            // sets stay at one version.
            if (afsSupportInfo.Version122Supported)
            {
                return new EulearAction[]
                       {
                           new EzairoAfs2RecordDataAction(),
                           new EzairoAfs2SubmitAction(firmwareInfo.NumberOfFftBins, (decimal) firmwareInfo.SampleRateHz)
                       };
            }
            return new EulearAction[]
                   {
                       new EzairoAfs1RecordDataAction(),
                       new EzairoAfs1SubmitAction(firmwareInfo.NumberOfFftBins, (decimal) firmwareInfo.SampleRateHz)
                   };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new []{StandardTags.ProgramModule};
        }

        /// <summary>
        /// A new support info is built on each call from the module info the firmware has for
        /// number 10, variant 0, which may be null.
        /// </summary>
        private static AfsSupportInfo GetAfsSupportInfo(FirmwareInfo firmwareInfo)
        {
            return new AfsSupportInfo(firmwareInfo.GetModuleInfoIfExistsFor(AfsModuleNumber, AfsVariantNumber));
        }

        /// <summary>
        /// Answers the version questions for one module info; a null module info makes every answer
        /// false.
        /// </summary>
        private class AfsSupportInfo
        {
            public AfsSupportInfo(FirmwareModuleInfo afsModuleInfo)
            {
                AfsModuleInfo = afsModuleInfo;
            }

            private FirmwareModuleInfo AfsModuleInfo { get; set; }

            public bool AnyVersionSupported => Version111Supported || Version122Supported;

            /// <summary>
            /// Version 1 needs variant 0 and a module version that passes IsWithin(1, 1); version 2
            /// uses IsWithin(2, 2) instead.
            /// </summary>
            public bool Version111Supported => AfsModuleInfo != null &&
                                               AfsModuleInfo.ModuleIdentifier.Variant == AfsVariantNumber &&
                                               AfsModuleInfo.ModuleVersion.IsWithin(1, 1);

            public bool Version122Supported => AfsModuleInfo != null &&
                                               AfsModuleInfo.ModuleIdentifier.Variant == AfsVariantNumber &&
                                               AfsModuleInfo.ModuleVersion.IsWithin(2, 2);
        }
    }
}
