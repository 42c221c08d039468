/*
 * Sends the ENR configuration to program RAM as a series of typed blocks. A
 * WolverineEnrBlockCalculator derives each block set from the FFT bins, calibration, gain adjusts
 * and the ENR property group. A WolverineEnrBlockSender transmits the blocks with the ProgramRAM
 * command history. Data type 0, which carries the enable flag and channel numbers, is always sent,
 * so turning ENR off still reaches program RAM; the remaining types are sent only when ENR is
 * enabled.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Wolverine.ENR
{
    class WolverineEnrSubmitAction : EulearAction
    {
        public WolverineEnrSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        private FftBins FftBins { get; set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // This action changes no properties; the same empty array is returned on both paths.
            PropertyItem[] propertiesToSendBack = { };
            var enrPropertyGroup = GetEnrPropertyGroup(eulearActionParams);
            var enrBlockCalculator = new WolverineEnrBlockCalculator(FftBins, eulearActionParams.GetCalibrationPropertyGroup(), eulearActionParams.GetGainAdjusts(), enrPropertyGroup);
            var enrBlockSender = new WolverineEnrBlockSender(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM]);

            enrBlockSender.SendEnrBlocks(0, enrBlockCalculator.GetDataType0ValuesEnableAndChannelNumbersBlocks());

            if (!EnrPropertiesInterpreter.GetEnrIsEnabled(enrPropertyGroup))
            {
                return propertiesToSendBack;
            }

			// Types 1 to 7 are sent in ascending order, followed by extended types 0 and 1 through
			// a separate send method.
			enrBlockSender.SendEnrBlocks(1, enrBlockCalculator.GetDataType1ValuesNumBinsInEnrChannelsBlocks());
			enrBlockSender.SendEnrBlocks(2, enrBlockCalculator.GetDataType2ValuesSnrThresholdsBlocks());
			enrBlockSender.SendEnrBlocks(3, enrBlockCalculator.GetDataType3ValuesGainMultiplierBlocks());
			enrBlockSender.SendEnrBlocks(4, enrBlockCalculator.GetDataType4LowNoiseLevelThreshBlocks());
			enrBlockSender.SendEnrBlocks(5, enrBlockCalculator.GetDataType5TimeConstantsBlocks());
			enrBlockSender.SendEnrBlocks(6, enrBlockCalculator.GetDataType6LowNoiseGainFactorsBlocks());
			enrBlockSender.SendEnrBlocks(7, enrBlockCalculator.GetDataType7HighNoiseGainFactorsBlocks());

			enrBlockSender.SendExtendedEnrBlocks(0, enrBlockCalculator.GetExtendedDataType0HighNoiseLevelThreshBlocks());
			enrBlockSender.SendExtendedEnrBlocks(1, enrBlockCalculator.GetExtendedDataType1AdaptiveSpeechTimeConstantsBlocks());

			return propertiesToSendBack;
        }

        private static PropertyGroup GetEnrPropertyGroup(EulearActionParams eulearActionParams)
        {
            return (PropertyGroup)eulearActionParams.PropertyToActOn[PropertyItemIds.ENR.EnrPropertyItemIds.EnrModule];
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var action = new PropertyGroup(PropertyItemIds.ENR.EnrSubmitActionIds.Action);
            return action;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        /// <summary>
        /// Not public; GetTags marks it as a program module submit action.
        /// </summary>
        public override bool IsPublic()
        {
            return false;
        }
    }
}
