/*
 * Reads instantaneous input levels for each bin from a chosen program and converts them to
 * calibrated dB values. DoAction first retargets the action params to the program named by its own
 * ProgramIndexToGetInputModeDataFrom property. It then reads one word per FFT bin and combines
 * each word with the Scheme2 front input calibration and the program's gain adjusts. The rounded
 * levels are returned as one collection.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    internal class EzairoCasReadInstantaneousInputLevelsAction:EulearAction
    {
        private int CommandId { get; }
        public int NumFftBins { get; private set; }
        public int MaxNumPrograms { get; private set; }

        public EzairoCasReadInstantaneousInputLevelsAction(int baseCasCommandNumber, int numFftBins, int maxNumPrograms)
        {
            this.NumFftBins = numFftBins;
            MaxNumPrograms = maxNumPrograms;
            // The base CAS number is shifted left four bits and added to the fixed command ID:
            // base 3 gives 0x815002 + 0x30 = 0x815032.
            CommandId = 0x815002 + (baseCasCommandNumber << 4);
        }


        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The calibration and gain adjusts below are read through these copied params, so they
            // are taken relative to the selected program's group.
            var eulearActionParamsToUse = CloneEulearActionParamsForProgramToUse(eulearActionParams, CasReadInstantaneousInputLevelsActionIds.ProgramIndexToGetInputModeDataFrom, MaxNumPrograms);

            var commandResponse = eulearActionParamsToUse.ConnectionAgent.ReadData(CommandId, NumFftBins);
            var inputLevelsInFftBins = commandResponse.Select(x => (int) FixedPointType.S23F0.FixedPointToDecimal(x));
            
            var frontInputCalData = eulearActionParamsToUse.Scheme2FrontInputCal(false);

            var frontInputCalDataInFftBins = frontInputCalData.Select(p => p.Y);

            var gainAdjustsInFftBins = eulearActionParamsToUse.GetGainAdjusts();
            var fftGain = EzairoCommonMethods.GetFftGainFor(NumFftBins);
            // Each bin's adjustment is the gain adjust minus the calibration value, minus the FFT
            // gain for this bin count. Zip stops at the shorter sequence, so the output never has
            // more entries than its shortest input.
            var calculatedOutputsInFftBins = frontInputCalDataInFftBins.Zip(gainAdjustsInFftBins, (cal, gain) => -(cal - gain) - fftGain);
            // Worked example: a raw value of 65536 scales to 3.01. With calibration 10, gain
            // adjust 2 and FFT gain 5, the adjustment is -13, so the level is -9.99, which rounds
            // to zero decimals as -10.
            var inputLevelsInMillivoltsInFftBins = inputLevelsInFftBins.Zip(calculatedOutputsInFftBins, (input, adjustment) => ((new decimal(3.01)*input/new decimal(65536)) + adjustment).StandardRound(0));

            var result = new NumericCollectionPropertyItem(CasReadInstantaneousInputLevelsActionIds.Out.InstantaneousInputLevels_dB);
            result.Values.AddRange(inputLevelsInMillivoltsInFftBins);

            return new[] { result };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var properties = new PropertyItem[]
            {
                new NumericPropertyItem(CasReadInstantaneousInputLevelsActionIds.ProgramIndexToGetInputModeDataFrom) {Value = 0},
            };

            return new PropertyGroup(CasReadInstantaneousInputLevelsActionIds.Action, properties);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static EulearActionParams CloneEulearActionParamsForProgramToUse(EulearActionParams originalEulearActionParams, string programIndexString, int maxNumPrograms)
        {
            var programInfo = originalEulearActionParams.CreateProgramInfo(programIndexString, maxNumPrograms);

            var eulearActionParamsToUse = originalEulearActionParams.CopyWithNewPropertyToActOn(programInfo.ProgramGroup);
            return eulearActionParamsToUse;
        }
    }
}
