/*
 * Builds and sends the noise generator's program RAM submit command. It reads the calibration
 * points and gain adjusts from the action parameters, then reads the module's enabled, mute and
 * level settings and resolves each of the two filters to five taps. These values go to
 * EzairoNoiseGeneratorVar2Calculator, whose submit command data is sent through the connection
 * agent. The send happens even when the module is disabled; the enabled flag is passed to the
 * calculator along with the other values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.NoiseGenerator
{
    internal class EzairoNoiseGeneratorVar2SubmitAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams gardetorActionParams)
        {
            // Sends are logged in the ProgramRAM command history, which must be present in
            // CommandHistories.
            CommandHistory commandHistory = gardetorActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];
            ConnectionAgent connectionAgent = gardetorActionParams.ConnectionAgent;

            CommandData submitCommandData = GetNoiseGenVarSubmitCommandData(gardetorActionParams);

            // PadOrTruncate is called with 16 and 0L, so the payload is fitted to 16 values with 0
            // as filler before it is sent.
            connectionAgent.SendData((long)submitCommandData.CommandId, submitCommandData.Data.PadOrTruncate(16, 0L), commandHistory);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.NoiseGenerator.NoiseGeneratorSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        /// <summary>
        /// Not exposed as a public action; it is found through its ProgramModuleSubmitAction tag.
        /// </summary>
        public override bool IsPublic()
        {
            return false;
        }

        private CommandData GetNoiseGenVarSubmitCommandData(EulearActionParams gardetorActionParams)
        {
            // Only the Y value of each scheme-2 front input calibration point is used, truncated
            // to int.
            IEnumerable<int> frequencyHzList = CalibrationScheme2Extensions.Scheme2FrontInputCal(gardetorActionParams, false).Select(point => (int)point.Y);
            IEnumerable<int> gainAdjusts = gardetorActionParams.GetGainAdjusts().Select(x => (int)x);

            PropertyItem noiseGenModule = gardetorActionParams.PropertyToActOn[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.NoiseGeneratorModule];
            bool enabled = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.Enabled].AsBool();
            bool externalAudioMuted = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.ExternalAudioMuted].AsBool();
            int dbSpl = (int)noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.Level_dBSPL].GetDecimal();
            NoiseGeneratorFilterResponseChoice filterResponseChoice = (NoiseGeneratorFilterResponseChoice)noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.FilterResponse].AsChoice().Value;
            NoiseGeneratorFilterResponseChoice filterResponseChoice2 = (NoiseGeneratorFilterResponseChoice)noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.FilterResponse2].AsChoice().Value;

            decimal filter1B0;
            decimal filter1B1;
            decimal filter1B2;
            decimal filter1A1;
            decimal filter1A2;
            // The comparison is made as a Choice. Only the Custom response reads the user's stored
            // taps; any other response takes the preset taps for that choice, so stored custom
            // taps are ignored in that case.
            if (filterResponseChoice.Equals((Choice)NoiseGeneratorFilterResponseChoice.Custom))
            {
                PropertyItem customFilterTaps = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTaps];
                filter1B0 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB0].GetDecimal();
                filter1B1 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB1].GetDecimal();
                filter1B2 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB2].GetDecimal();
                filter1A1 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA1].GetDecimal();
                filter1A2 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA2].GetDecimal();
            }
            else
            {
                EzairoNoiseGeneratorFilterTapsPresets.FilterTaps filterTaps = EzairoNoiseGeneratorFilterTapsPresets.GetFilterTapsForChoice(filterResponseChoice);
                filter1B0 = filterTaps.B0;
                filter1B1 = filterTaps.B1;
                filter1B2 = filterTaps.B2;
                filter1A1 = filterTaps.A1;
                filter1A2 = filterTaps.A2;
            }

            decimal filter2B0;
            decimal filter2B1;
            decimal filter2B2;
            decimal filter2A1;
            decimal filter2A2;
            // The second filter is resolved the same way from its own choice and its own
            // CustomFilterTaps2 group, independent of the first.
            if (filterResponseChoice2.Equals((Choice)NoiseGeneratorFilterResponseChoice.Custom))
            {
                PropertyItem customFilterTaps2 = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTaps2];
                filter2B0 = customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB0].GetDecimal();
                filter2B1 = customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB1].GetDecimal();
                filter2B2 = customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB2].GetDecimal();
                filter2A1 = customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA1].GetDecimal();
                filter2A2 = customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA2].GetDecimal();
            }
            else
            {
                EzairoNoiseGeneratorFilterTapsPresets.FilterTaps filterTaps = EzairoNoiseGeneratorFilterTapsPresets.GetFilterTapsForChoice(filterResponseChoice2);
                filter2B0 = filterTaps.B0;
                filter2B1 = filterTaps.B1;
                filter2B2 = filterTaps.B2;
                filter2A1 = filterTaps.A1;
                filter2A2 = filterTaps.A2;
            }

            var noiseGenCalculator = new EzairoNoiseGeneratorVar2Calculator(frequencyHzList, gainAdjusts, enabled, externalAudioMuted, dbSpl, 
                                                                            filter1B0, filter1B1, filter1B2, filter1A1, filter1A2,
                                                                            filter2B0, filter2B1, filter2B2, filter2A1, filter2A2);
            // Validate runs before GetSubmitCommandData, and DoAction sends only after this method
            // returns, so any check it makes comes before data reaches the connection agent.
            noiseGenCalculator.Validate();

            return noiseGenCalculator.GetSubmitCommandData();
        }
    }
}
