/*
 * Submits one program's WDRC acclimatisation settings to program RAM. It reads the program's WDRC
 * module and acclimatisation module from the property being acted on. From them it collects, per
 * active channel, the compression ratio being acclimatised and its delta, plus a maximum gain
 * delta for each FFT bin. These feed an EzairoWdrcAcclimatisationProgramCalculator, which is
 * validated against the program's current bin gains before its command data is requested. All
 * property reads and both validations finish before the first write. Each command is then written
 * from offset 0 by its own block writer, which also records to the ProgramRAM command history.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;
using WdrcPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC.WdrcPropertyItemIds;
using WdrcAcclimatisationProgramPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation.WdrcAcclimatisationProgramPropertyItemIds;
using WdrcAcclimatisationProgramSubmitActionIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation.WdrcAcclimatisationProgramSubmitActionIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    internal class EzairoWdrcAcclimatisationProgramSubmitAction : EulearAction
    {
        /// <summary>
        /// The bin count and knee-point limit are fixed at construction and bound the loops and
        /// validation below.
        /// </summary>
        public EzairoWdrcAcclimatisationProgramSubmitAction(int numFftBins, int maxNumWdrcKneePoints)
        {
            NumFftBins = numFftBins;
            MaxNumWdrcKneePoints = maxNumWdrcKneePoints;
        }

        public int NumFftBins { get; private set; }
        public int MaxNumWdrcKneePoints { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory programRamCommandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            foreach (CommandData commandData in GetSubmitCommandData(eulearActionParams))
            {
                // A new writer is made per command so each one is tied to that command's id. All
                // of them share the connection and the ProgramRAM history.
                EzairoWriter16WordBlocksBlockIdStartBit18 writer = new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, programRamCommandHistory, commandData.CommandId);
                writer.Write(0, commandData.Data);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(WdrcAcclimatisationProgramSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            // Returns false, unlike the volume-learning actions, which return true.
            return false;
        }

        private IEnumerable<CommandData> GetSubmitCommandData(EulearActionParams eulearActionParams)
        {
            PropertyItem activeProgramProperty = eulearActionParams.PropertyToActOn;
            PropertyItem wdrcModule = activeProgramProperty[WdrcPropertyItemIds.WdrcModule];
            PropertyItem wdrcAcclimatisationModule = activeProgramProperty[WdrcAcclimatisationProgramPropertyItemIds.WdrcAcclimatisationModule];

            // The decimal channel count is truncated to int and limits both per-channel loops
            // below.
            int numChannels = (int)wdrcModule[WdrcPropertyItemIds.NumberOfActiveChannels].GetDecimal();
            int compressionRatioToAcclimatise = (int)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.CompressionRatioToAcclimatise].GetDecimal();
            // This runs before the value is used to choose a knee point, so an out-of-range choice
            // throws before any knee-point lookup.
            EzairoWdrcAcclimatisationProgramCalculator.ValidateCompressionRatioToAcclimatise(compressionRatioToAcclimatise, MaxNumWdrcKneePoints);

            List<decimal> channelCompressionRatios = new List<decimal>();
            PropertyItem channelsGroup = wdrcModule[WdrcPropertyItemIds.Channels];
            for (int channelNumber = 0; channelNumber < numChannels; channelNumber++)
            {
                PropertyItem channel = channelsGroup[channelNumber.ToString()];
                decimal compressionRatio = 0;
                // A choice of 0 takes the expander ratio. A choice of n takes knee point n - 1;
                // for example, 2 reads knee point "1".
                if (compressionRatioToAcclimatise == 0)
                {
                    compressionRatio = channel[WdrcPropertyItemIds.ExpanderCompressionRatio].GetDecimal();
                }
                else
                {
                    string kneePointNumber = (compressionRatioToAcclimatise - 1).ToString();
                    compressionRatio = channel[WdrcPropertyItemIds.KneePoints][kneePointNumber][WdrcPropertyItemIds.CompressionRatio].GetDecimal();
                }
                channelCompressionRatios.Add(compressionRatio);
            }

            bool wdrcAcclimatisationModuleEnabled = wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.Enabled].AsBool();
            bool fixedModeEnabled = wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.FixedModeEnabled].AsBool();
            int fixModePercentLevel = (int)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.FixedModePercentLevel].GetDecimal();
            // Both casts throw InvalidCastException if the item is not a PropertyGroup.
            PropertyGroup maxBinGainDeltas = (PropertyGroup)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.MaxBinGainDeltas_dB];
            PropertyGroup compressionRatioDeltas = (PropertyGroup)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.CompressionRatioDeltas];

            List<int> maxGainDeltaPerBinInDb = new List<int>();
            // Bins are looked up by key "0" to NumFftBins - 1, and each decimal delta is truncated
            // to int.
            for (int binNumber = 0; binNumber < NumFftBins; binNumber++)
            {
                int maxGainDelta = (int)maxBinGainDeltas[binNumber.ToString()].GetDecimal();
                maxGainDeltaPerBinInDb.Add(maxGainDelta);
            }

            List<decimal> compressionRatioDeltaPerChannel = new List<decimal>();
            // Deltas are read only for active channels, matching the channel-ratio list built
            // above index for index.
            for (int channelNumber = 0; channelNumber < numChannels; channelNumber++)
            {
                decimal compressionRatioDelta = compressionRatioDeltas[channelNumber.ToString()].GetDecimal();
                compressionRatioDeltaPerChannel.Add(compressionRatioDelta);
            }

            EzairoWdrcAcclimatisationProgramCalculator calculator = new EzairoWdrcAcclimatisationProgramCalculator(
                wdrcAcclimatisationModuleEnabled,
                fixedModeEnabled,
                fixModePercentLevel,
                compressionRatioToAcclimatise,
                maxGainDeltaPerBinInDb,
                compressionRatioDeltaPerChannel,
                channelCompressionRatios);

            // Takes every bin gain in group order, truncated to int. The count comes from the
            // group, not from NumFftBins.
            List<int> binGainsProgramProperty = ((PropertyGroup)wdrcModule[WdrcPropertyItemIds.BinGains]).Select(p => (int)p.GetDecimal()).ToList();

            // Validate must run before GetSubmitCommandData so invalid gains throw before any
            // command data is produced.
            calculator.Validate(binGainsProgramProperty);
            return calculator.GetSubmitCommandData();
        }
    }
}
