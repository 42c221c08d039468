/*
 * Registers the DDM module with the framework based on the firmware's module 5 info. Each override
 * builds a new DdmSupportInfo from the firmware. Only when variant 1 or 2 at an accepted version
 * is present does it consume module 5, create the DDM properties, request calibration ids and
 * return actions; otherwise it returns the base class's empty results or null. Variant 2 gets
 * submit, record-data and input-mode actions, and variant 1 also gets a gain-adjust action built
 * from the firmware sample rate.
 */
using System.Collections.Generic;


using InputSelectorIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM.DdmPropertyItemIds;

using PropertyItemFactories = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Ezairo.DDM
{
    internal class EzairoDdmModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int DdmModuleNumber = 5;

        private const int Ddm1VariantNumber = 1;
        private const int Ddm2VariantNumber = 2;

        private const int DdmInputModeId = 4;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return GetDdmSupportInfo(firmwareInfo).AnyVariantSupported
                       ? new int[] { DdmModuleNumber }
                       : BaseModuleDefinitionImpl.NoModulesConsumed;
        }

        public override PropertyItems.PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var ddmSupportInfo = GetDdmSupportInfo(moduleDefinitionParams.FirmwareInfo);

            if (ddmSupportInfo.AnyVariantSupported)
            {
                // Both variants share one property set, which includes the
                // omni-threshold-applies-to-FDM item.
                var ddmPropertyItemFactory = new PropertyItemFactories.DdmPropertyItemFactory(includeOmniThresholdAppliesToFdm: true);
                return ddmPropertyItemFactory.CreateProperties();
            }

            // Returns null, not an empty group, when no supported DDM variant is present.
            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;

            var ddmSupportInfo = GetDdmSupportInfo(firmwareInfo);

            // A module reports a single Variant value, so at most one of these branches can match;
            // both build their FFT bins from the firmware.
            if (ddmSupportInfo.Variant2Supported)
            {
                return new EulearAction[]
                {
                    new EzairoDdm2SubmitAction(firmwareInfo.CreateFftBins()),
                    new EzairoDdm2RecordDataAction(moduleDefinitionParams.RecordDataBitValuePackerFactory),
                    CreateInputModeNameIdAction()
                };
            }

            if (ddmSupportInfo.Variant1Supported)
            {
                return new EulearAction[]
                {
                    new EzairoDdm1SubmitAction(firmwareInfo.CreateFftBins()),
                    new EzairoDdm1RecordDataAction(moduleDefinitionParams.RecordDataBitValuePackerFactory),
                    new EzairoDdm1GainAdjustAction((decimal)firmwareInfo.SampleRateHz),
                    CreateInputModeNameIdAction()
                };
            }

            return BaseModuleDefinitionImpl.NoActions;
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            // Returns the ids 1, 2 and 4 together whenever either variant is supported, whichever
            // one it is.
            return GetDdmSupportInfo(firmwareInfo).AnyVariantSupported
                       ? new[] { Ddm1VariantNumber, Ddm2VariantNumber, DdmInputModeId }
                       : BaseModuleDefinitionImpl.NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new string[] { StandardTags.ProgramModule, StandardTags.InputModule };
        }
        

        private DdmSupportInfo GetDdmSupportInfo(FirmwareInfo firmwareInfo)
        {
            return new DdmSupportInfo(firmwareInfo.GetModuleInfoIfExistsFor(DdmModuleNumber));
        }

        private static InputModeNameIdAction CreateInputModeNameIdAction()
        {
            // Links the DDM module choice in the input selector to input mode id 4.
            return new SimpleInputModeNameIdAction(InputSelectorIds.DdmModule, DdmInputModeId);
        }

        /// <summary>
        /// Wraps the module 5 info, which may be null; a missing module makes every flag false.
        /// </summary>
        class DdmSupportInfo
        {
            public DdmSupportInfo(FirmwareModuleInfo ddmModuleInfo)
            {
                DdmModuleInfo = ddmModuleInfo;
            }

            private FirmwareModuleInfo DdmModuleInfo { get; set; }

            public bool AnyVariantSupported
            {
                get { return Variant1Supported || Variant2Supported; }
            }

            public bool Variant1Supported
            {
                // True only when the module exists, reports variant 1, and its version passes
                // IsWithin(1, 1); the variant 2 check differs only in the variant number.
                get { return DdmModuleInfo != null && DdmModuleInfo.ModuleIdentifier.Variant == 1 && DdmModuleInfo.ModuleVersion.IsWithin(1, 1); }
            }

            public bool Variant2Supported
            {
                get { return DdmModuleInfo != null && DdmModuleInfo.ModuleIdentifier.Variant == 2 && DdmModuleInfo.ModuleVersion.IsWithin(1, 1); }
            }
        }

    }
}
