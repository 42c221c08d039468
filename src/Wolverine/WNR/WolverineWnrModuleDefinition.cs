/*
 * Registers the WNR module (number 21) with the framework when the firmware reports that module
 * with a version that passes IsWithin(1, 2). Every override checks WnrSupportedIn first. When
 * supported, it consumes module 21, supplies WNR properties, offers a record-data action and a
 * submit action, and lists the calibration ids it needs. Otherwise it consumes no modules, returns
 * null properties, no actions and an empty id list.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.WNR
{
    internal class WolverineWnrModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int WnrModuleNumber = 21;
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return WnrSupportedIn(firmwareInfo) ? new[]{ WnrModuleNumber } : NoModulesConsumed;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (WnrSupportedIn(moduleDefinitionParams.FirmwareInfo))
            {
                var wnrPropertyItemFactory = new WnrPropertyItemFactory();
                return wnrPropertyItemFactory.CreateWnrProperties();
            }
            // Callers get null rather than an empty group when the firmware lacks WNR.
            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (WnrSupportedIn(firmwareInfo))
            {
                // FftBins is built from the firmware's sample rate and bin count, so the submit
                // action's frequency-to-bin mapping follows the connected firmware.
                var fftBins = new FftBins((decimal)firmwareInfo.SampleRateHz, firmwareInfo.NumberOfFftBins);
                return new EulearAction[]
                {
                    new WolverineWnrRecordDataAction(), 
                    new WolverineWnrSubmitAction(fftBins)
                };
            }
            return NoActions;
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            var requiredCalibrationIds = new List<int>();
            if (WnrSupportedIn(firmwareInfo))
            {
                requiredCalibrationIds.Add(1);
                requiredCalibrationIds.Add(3);
                requiredCalibrationIds.Add(2);
                requiredCalibrationIds.Add(4);
                requiredCalibrationIds.Add(6);
            }
            // A new list is returned on each call; it stays empty when WNR isn't supported.
            return requiredCalibrationIds;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }

        private static bool WnrSupportedIn(FirmwareInfo firmwareInfo)
        {
            var wnrModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(WnrModuleNumber);
            // A missing module entry and an out-of-range version both count as unsupported.
            return (wnrModuleInfo != null) && (wnrModuleInfo.ModuleVersion.IsWithin(1, 2));
        }
    }
}
