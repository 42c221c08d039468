/*
 * Defines the program config module. Whatever the firmware, it consumes module 1 and requires
 * calibration IDs 1 and 3. It contributes properties built without flat-battery beeps and is
 * tagged as a program module. Its actions are a record-data action and a submit action.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ProgramConfig
{
    using System.Collections.Generic;
    using PropertyItems;
    using PropertyItems.PropertyItemFactories;
    using Utilities;

    internal class WolverineProgramConfigModuleDefinition : BaseModuleDefinitionImpl
    {
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return new[] { 1 };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            return new ProgramConfigPropertyItemFactory(hasFlatBatteryBeeps: false).CreateProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            // Built from the firmware's sample rate and FFT bin count; only the submit action
            // receives it.
            var fftBins = new FftBins(firmwareInfo.SampleRateHz, firmwareInfo.NumberOfFftBins);
            return new EulearAction[]
            {
                new WolverineProgramConfigRecordDataAction(),
                new WolverineProgramConfigSubmitAction(fftBins),
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return new[]
            {
                1,
                3,
            };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }
    }
}
