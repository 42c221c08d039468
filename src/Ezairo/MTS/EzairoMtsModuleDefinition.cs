/*
 * Declares a top-level module whose presence depends on the firmware reporting module 45 at index
 * 0 with a version that passes IsWithin(1, 1). IsMtsSupported is the single gate: when it holds,
 * the module consumes its own module number, exposes a stimulate and a stop action and requires
 * one calibration id. When it fails, the module consumes no modules, offers no actions and
 * requires no calibrations. It never defines properties.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Ezairo.MTS
{
    internal class EzairoMtsModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Used both as the consumed module number and as the lookup key in IsMtsSupported, so
        /// changing it changes both.
        /// </summary>
        private const int EzairoMtsModuleId = 45;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsMtsSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }
            return new[] { EzairoMtsModuleId };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            return NoProperties;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            FirmwareInfo firmwareInfo = moduleDefinitionParams.FirmwareInfo;

            int numberOfFftBins = firmwareInfo.NumberOfFftBins;
            int sampleRateHz = firmwareInfo.SampleRateHz;

            var gardetorActions = new List<EulearAction>();
            // Both actions are added together or neither is; the FFT bin count and sample rate are
            // read above even when unsupported, but are then unused.
            if (IsMtsSupported(firmwareInfo))
            {
                gardetorActions.Add(new EzairoMtsStimulateAction(numberOfFftBins, sampleRateHz));
                gardetorActions.Add(new EzairoMtsStopAction());
            }
            return gardetorActions;
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!IsMtsSupported(firmwareInfo))
            {
                return NoCalibrationIdsRequired;
            }

            // The same support check as GetConsumedModuleNumbers, so calibration is demanded only
            // for firmware that also consumes the module.
            return new[] { 3 };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.TopLevelModule };
        }

        private static bool IsMtsSupported(FirmwareInfo firmwareInfo)
        {
            // A null result means the firmware has no module 45 at index 0; the null check comes
            // first so the version is never read from a missing entry.
            FirmwareModuleInfo firmwareModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoMtsModuleId, 0);
            return firmwareModuleInfo != null && firmwareModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
