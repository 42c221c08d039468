/*
 * Exposes the DDM input module only when the firmware lists module 5, variant 1, at a version
 * accepted by IsWithin(1, 1). Every override except GetTags checks that first and otherwise
 * returns an empty or null result. When DDM is supported, the class supplies the DDM property
 * tree, five actions, six calibration ids and the program and input module tags.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.DDM
{
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM;
    using TorreVik.Eulear.EulearApi.Wolverine.ADM;
    using TorreVik.Eulear.Utilities;
    using System.Collections.Generic;

    internal class WolverineDdmModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int WolverineDdmModuleNumber = 5;
        private const int WolverineDdmVariantNumber = 1;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsDdmSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            return new int[] { WolverineDdmModuleNumber };
        }

        public override PropertyItems.PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsDdmSupported(moduleDefinitionParams.FirmwareInfo))
            {
                // Unsupported firmware yields null here, not an empty group.
                return null;
            }

            return new DdmPropertyItemFactory(false).CreateProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsDdmSupported(firmwareInfo))
            {
                return NoActions;
            }

            // Sample rate and bin count are taken from the firmware info and handed to the submit
            // action.
            FftBins fftBins = new FftBins(firmwareInfo.SampleRateHz, firmwareInfo.NumberOfFftBins);

            return new EulearAction[]
            {
                new WolverineDdmRecordDataAction(),
                new WolverineDdmSubmitAction(fftBins),
                new SimpleInputModeNameIdAction(
                    DdmPropertyItemIds.DdmModule,
                    4),
                new WolverineGenericAdmGainAdjustAction(
                    DdmPropertyItemIds.DdmModule,
                    firmwareInfo.SampleRateHz),
                new WolverineAdmLiveDisplayReadAction()
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!IsDdmSupported(firmwareInfo))
            {
                return NoCalibrationIdsRequired;
            }

            return new int[] { 1, 3, 2, 4, 6, 5 };
        }

        public override IEnumerable<string> GetTags()
        {
            // Tags are returned whether or not the firmware supports DDM.
            return new string[]
            {
                StandardTags.ProgramModule,
                StandardTags.InputModule
            };
        }

        private static bool IsDdmSupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo ddmModule = firmwareInfo.GetModuleInfoIfExistsFor(WolverineDdmModuleNumber, WolverineDdmVariantNumber);
            // A null module info means the firmware does not list this module and variant, which
            // counts as unsupported.
            bool isDdmSupported = ddmModule != null && ddmModule.ModuleVersion.IsWithin(1, 1);
            return isDdmSupported;
        }
    }
}
