/*
 * Declares the MCNS module, module number 11, which counts as supported when the firmware lists it
 * with a version that passes IsWithin(1, 1). Every override checks support first and returns the
 * base class's empty result when it fails. Otherwise it builds an MCNS property group holding an
 * enable flag, an active-channel count and 24 channel subgroups. It also builds two actions: a
 * record-data action that stores the settings in the fitting table, and a submit action that sends
 * them through the connection. Both actions are given the firmware's FFT bin count, and the
 * methods return arrays, so nothing is deferred.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCNS;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCNS
{
    internal class EzairoMcnsModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int EzairoMcnsModuleNumber = 11;
        /// <summary>
        /// All 24 channel groups are always created. The actions read groups "0" up to
        /// NumberOfActiveChannels minus one, so only counts up to 24 have groups to read.
        /// </summary>
        private const int MaxNumberOfMcnsChannels = 24;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsMcnsSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> consumedModuleNumbers = new[] {EzairoMcnsModuleNumber};
            return consumedModuleNumbers;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsMcnsSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return NoProperties;
            }

            return CreateMcnsProperties();
        }

        /// <summary>
        /// The submit action receives the sample rate cast to decimal. Both actions get the same
        /// NumFftBins, which also sets the start-bin field width in the record.
        /// </summary>
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsMcnsSupported(firmwareInfo))
            {
                return NoActions;
            }

            return new EulearAction[]
            {
                new EzairoMcnsRecordDataAction(firmwareInfo.NumberOfFftBins,
                    moduleDefinitionParams.RecordDataBitValuePackerFactory),
                new EzairoMcnsSubmitAction(firmwareInfo.NumberOfFftBins, (decimal)firmwareInfo.SampleRateHz)
            };
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!IsMcnsSupported(firmwareInfo))
            {
                return NoCalibrationIdsRequired;
            }

            IEnumerable<int> calibrationIds = new[] {1};
            return calibrationIds;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModule};
        }

        public static bool IsMcnsSupported(FirmwareInfo firmwareInfo)
        {
            var mcnsModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(EzairoMcnsModuleNumber);
            return mcnsModuleInfo != null && mcnsModuleInfo.ModuleVersion.IsWithin(1, 1);
        }

        private static PropertyGroup CreateMcnsProperties()
        {
            var channelsGroup = CreateChannelsGroup();

            var propertyItems = new PropertyItem[]
            {
                StandardPropertyItemFactories.CreateBooleanItem(McnsPropertyItemIds.Enabled, false),
                new NumericPropertyItem(McnsPropertyItemIds.NumberOfActiveChannels)
                {
                    Value = 1
                },
                channelsGroup
            };

            return new PropertyGroup(McnsPropertyItemIds.McnsModule, propertyItems);
        }

        private static PropertyGroup CreateChannelsGroup()
        {
            var channels = new List<PropertyItem>();
            for (int i = 0; i < MaxNumberOfMcnsChannels; i++)
            {
                channels.Add(CreateChannel(i));
            }

            return new PropertyGroup(McnsPropertyItemIds.Channels, channels);
        }

        /// <summary>
        /// The default start bin equals the channel index, so channel 3 starts at bin 3. The other
        /// defaults are a 40 dB SPL threshold, a ratio of 0.7, a 20 ms offset and a 200 ms onset.
        /// </summary>
        private static PropertyGroup CreateChannel(int channelIndex)
        {
            var propertyItems = new PropertyItem[]
            {
                new NumericPropertyItem(McnsPropertyItemIds.StartBin)
                {
                    Value = channelIndex
                },
                new NumericPropertyItem(McnsPropertyItemIds.ExpansionThreshold_dBSPL)
                {
                    Value = 40
                },
                new NumericPropertyItem(McnsPropertyItemIds.ExpansionRatio)
                {
                    Value = 0.7M
                },
                new NumericPropertyItem(McnsPropertyItemIds.OffsetTimeConstant_ms)
                {
                    Value = 20M
                },
                new NumericPropertyItem(McnsPropertyItemIds.OnsetTimeConstant_ms)
                {
                    Value = 200M
                }
            };

            return new PropertyGroup(channelIndex.ToString(), propertyItems);
        }
    }
}
