/*
 * Registers MCE as a program module only when the firmware reports module 10 with a version
 * passing IsWithin(1, 1), and every override checks this through MceSupportedIn. When it is
 * supported, the definition consumes module 10, supplies default settings, and adds a record-data
 * action and a submit action over the firmware's FFT bins. It also requires four calibration IDs.
 * Otherwise it returns the base class's empty values, or null properties.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCE;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.MCE
{
    internal class WolverineMceModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int MceModuleNumber = 10;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!MceSupportedIn(firmwareInfo))
            {
                return NoModulesConsumed;
            }
            
            return new[] {MceModuleNumber};
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (MceSupportedIn(moduleDefinitionParams.FirmwareInfo))
            {
                // Defaults: disabled, threshold 55, ratio 0.7, onset 200 ms, offset 20 ms.
                PropertyItem[] mceDefaultPropertyItems =
                {
                    StandardPropertyItemFactories.CreateBooleanItem(McePropertyItemIds.Enabled, false),
                    StandardPropertyItemFactories.CreateNumericItem(McePropertyItemIds.ExpansionThreshold_dBSPL, 55),
                    StandardPropertyItemFactories.CreateNumericItem(McePropertyItemIds.ExpansionRatio, .7M),
                    StandardPropertyItemFactories.CreateNumericItem(McePropertyItemIds.OnsetTimeConstant_ms, 200),
                    StandardPropertyItemFactories.CreateNumericItem(McePropertyItemIds.OffsetTimeConstant_ms, 20)
                };

                return new PropertyGroup(McePropertyItemIds.MceModule, mceDefaultPropertyItems);
            }

            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            
            if (MceSupportedIn(firmwareInfo))
            {
                // The submit action receives the firmware's sample rate and bin count through
                // these bins.
                FftBins fftBins = new FftBins(firmwareInfo.SampleRateHz, firmwareInfo.NumberOfFftBins);

                return new EulearAction[]
                {
                    new WolverineMceRecordDataAction(),
                    new WolverineMceSubmitAction(fftBins)
                };
            }

            return NoActions;
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (MceSupportedIn(firmwareInfo))
            {
                return new[] {1, 3, 2, 4};
            }

            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            // The tag is the same for every firmware, since no support check is made here.
            return new[] {StandardTags.ProgramModule};
        }

        private static bool MceSupportedIn(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo mceModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(MceModuleNumber);
            // A missing module entry yields false before its version is read, so firmware without
            // module 10 does not reach the version check.
            return mceModuleInfo != null && mceModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
