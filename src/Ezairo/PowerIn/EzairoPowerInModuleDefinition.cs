/*
 * Describes the PowerIn firmware module to the framework. One support check against the firmware
 * info gates the members, so unsupported firmware gets no consumed module, no properties and no
 * actions. When supported, the module claims module number 77. It builds a global property tree
 * with an enable flag, a leaky integrator time constant and one group per channel. It also hands
 * the firmware's FFT bin count and sample rate to its read, write and total power actions.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.PowerIn
{
    internal class EzairoPowerInModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Firmware module number that the support check looks up and that is reported as consumed.
        /// </summary>
        private const int PowerInModuleNumber = 77;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsPowerInSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }
            return new[] {PowerInModuleNumber};
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Unsupported firmware gets NoProperties, so callers never see a partial PowerIn tree.
            return !IsPowerInSupported(moduleDefinitionParams.FirmwareInfo) ? NoProperties : CreateModuleProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsPowerInSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoActions;
            }
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            // After the support check these are always 64 bins and 16000 Hz, but they are still
            // read from the firmware info so the actions get the values it reports.
            int numberOfBins = firmwareInfo.NumberOfFftBins;
            int samplesRate = firmwareInfo.SampleRateHz;
            return new EulearAction[]
            {
                new EzairoPowerInReadAction(numberOfBins, samplesRate),
                new EzairoPowerInWriteAction(numberOfBins, samplesRate),
                new EzairoPowerInReadTotalPowerAction(numberOfBins, samplesRate),
                new EzairoPowerInReadChannelValuesRawAction()
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            IsPowerInSupported(firmwareInfo);
            return NoCalibrationIdsRequired;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.GlobalModule};
        }

        /// <summary>
        /// Support needs three things: a module 77 entry in the firmware, a version accepted by
        /// IsWithin(1, 1), and exactly 64 FFT bins at 16000 Hz. Any other bin count or sample rate
        /// disables the whole module, not just some channels.
        /// </summary>
        private static bool IsPowerInSupported(FirmwareInfo firmwareInfo)
        {
            var powerInModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(PowerInModuleNumber);
            return powerInModuleInfo != null && powerInModuleInfo.ModuleVersion.IsWithin(1, 1) && firmwareInfo.NumberOfFftBins == 64 && firmwareInfo.SampleRateHz == 16000;
        }

        private static PropertyGroup CreateModuleProperties()
        {
            var powerInChannelItems = new List<PropertyItem>();
            // Each channel gets its own group named by its index, with StartBin defaulting to that
            // same index, so channel "3" starts at bin 3.
            for (int index = 0; index < EzairoPowerInConstants.NumChannels; ++index)
            {
                var powerInChannelPropertyItems = new PropertyItem[]
                {
                    new NumericPropertyItem(PropertyItemIds.PowerIn.PowerInPropertyItemIds.StartBin) {Value = index},
                };
                powerInChannelItems.Add(new PropertyGroup(index.ToString(), powerInChannelPropertyItems));
            }
            // Module defaults are disabled, with a 10 ms leaky integrator time constant, and the
            // channel groups nested under Channels.
            var powerInPropertyItems = new PropertyItem[]
            {
                StandardPropertyItemFactories.CreateBooleanItem(PropertyItemIds.PowerIn.PowerInPropertyItemIds.Enabled, false),
                StandardPropertyItemFactories.CreateNumericItem(PropertyItemIds.PowerIn.PowerInPropertyItemIds.LeakyIntegratorTimeConstant_ms, 10),
                new PropertyGroup(PropertyItemIds.PowerIn.PowerInPropertyItemIds.Channels, powerInChannelItems),
            };
            return new PropertyGroup(PropertyItemIds.PowerIn.PowerInPropertyItemIds.PowerInModule, powerInPropertyItems);
        }
    }
}
