/*
 * Registers the ISS program module, number 19, but only for firmware that reports that module with
 * a version passing IsWithin(1, 1). Every public member first checks this same support test.
 * Unsupported firmware therefore consumes no module number, gets null properties, no actions and
 * no calibration IDs. Supported firmware gets the ISS property group, the record, submit and
 * live-display actions, and calibration IDs 1, 3, 2 and 4. The submit action receives FFT bin
 * settings built from the firmware's sample rate and bin count.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Wolverine.ISS
{
    internal class WolverineIssModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int WolverineIssModuleNumber = 19;
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IssSupportedIn(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            return new[] { WolverineIssModuleNumber };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IssSupportedIn(moduleDefinitionParams.FirmwareInfo))
            {
                // Callers must handle a null group here, since unsupported firmware gets no ISS
                // properties.
                return null;
            }

            return new IssPropertyItemFactory().CreateProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            List<EulearAction> actions = new List<EulearAction>();

            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (IssSupportedIn(firmwareInfo))
            {
                // One FftBins instance is built from the firmware's sample rate and bin count. The
                // submit action keeps it and uses it to convert the 500 Hz and 5500 Hz band edges
                // to bins.
                FftBins fftBins = new FftBins((decimal)firmwareInfo.SampleRateHz, firmwareInfo.NumberOfFftBins);
                actions.Add(new WolverineIssRecordDataAction());
                actions.Add(new WolverineIssSubmitAction(fftBins));
                actions.Add(new WolverineIssLiveDisplayAction());
            }

            return actions;
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            List<int> requiredCalibrationIds = new List<int>();

            if (IssSupportedIn(firmwareInfo))
            {
                // IDs are added in the order 1, 3, 2, 4. Unsupported firmware gets an empty list
                // rather than null.
                requiredCalibrationIds.Add(1);
                requiredCalibrationIds.Add(3);
                requiredCalibrationIds.Add(2);
                requiredCalibrationIds.Add(4);
            }

            return requiredCalibrationIds;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }

        private static bool IssSupportedIn(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo issModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(WolverineIssModuleNumber);
            // A missing module entry means unsupported. A present entry still fails when its
            // version does not pass IsWithin(1, 1).
            return issModuleInfo != null && issModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
