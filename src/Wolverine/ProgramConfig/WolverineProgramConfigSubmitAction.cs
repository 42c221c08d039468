/*
 * Sends a program's config to the device. DoAction checks four values against fixed ranges, then
 * builds words from WolverineProgramConfigCalculator plus the input mode ID returned by the
 * store's GetInputModeId action. It packs them into 20-bit words and sends them with command 396,
 * recording the send in the ProgramRAM command history. The action is not public and is tagged as
 * a program module submit action.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ProgramConfig
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using History;
    using PropertyItems;
    using PropertyItems.PropertyItemIds.Framework;
    using Utilities;
    using WordRepacker = Utilities.WordRepacker;

    internal class WolverineProgramConfigSubmitAction : EulearAction
    {
        private const int WolverineProgramConfigSubmitCommand = 396;

        public WolverineProgramConfigSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ValidateProgramConfig(eulearActionParams);

            // Validation comes first, so out-of-range values throw before any words are built or
            // the input mode action runs.
            var submitWords = GetSubmitWords(eulearActionParams);
            var submitBytes = WordRepacker.Word20BitToBytes.Pack(submitWords);
            eulearActionParams.ConnectionAgent.SendData(WolverineProgramConfigSubmitCommand, submitBytes, eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM]);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ProgramConfigSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        private IEnumerable<long> GetSubmitWords(EulearActionParams eulearActionParams)
        {
            PropertyItem programConfig = eulearActionParams.PropertyToActOn[ProgramConfigPropertyItemIds.ProgramConfigModule];
            // Each value is truncated toward zero by the int cast, after validation has already
            // passed; for example, 70.9 dB becomes 70.
            int beepLevel               = (int)programConfig[ProgramConfigPropertyItemIds.BeepLevel_dB].GetDecimal();
            int beepFrequency           = (int)programConfig[ProgramConfigPropertyItemIds.BeepFrequency_Hz].GetDecimal();
            int volumeMin               = (int)programConfig[ProgramConfigPropertyItemIds.VolumeMin_dB].GetDecimal();
            int volumeMax               = (int)programConfig[ProgramConfigPropertyItemIds.VolumeMax_dB].GetDecimal();

            // The calculator receives calibration and the truncated values; its words are read
            // only after the input mode check below.
            var calculator = new WolverineProgramConfigCalculator(FftBins, eulearActionParams.GetCalibrationPropertyGroup(), beepLevel, beepFrequency, volumeMin, volumeMax);

            // The input mode ID is mandatory, so submitting fails when the store has no action
            // with this name.
            if (!eulearActionParams.ActionStore.ContainsEulearActionWithName(GetInputModeIdActionIds.Action))
            {
                throw new InvalidOperationException(
                    "Cannot submit ProgramConfig: Could not find " + GetInputModeIdActionIds.Action);
            }
            
            // Runs that action with the same parameters and uses only the first returned item,
            // truncated to int; an empty result makes First throw.
            int inputModeId                = (int)eulearActionParams.ActionStore.GetEulearActionByName(GetInputModeIdActionIds.Action).DoAction(eulearActionParams).First().GetDecimal();

            var resultantWords = new List<long>
            {
                calculator.GetBeepLevelWord(),
                calculator.GetBeepFrequencyWord(),
                calculator.GetVolumeMinWord(),
                calculator.GetVolumeMaxWord(),
                inputModeId,
            };

            return resultantWords;
        }

        private void ValidateProgramConfig(EulearActionParams eulearActionParams)
        {
            PropertyItem programConfig = eulearActionParams.PropertyToActOn[ProgramConfigPropertyItemIds.ProgramConfigModule];

            // Both bounds are inclusive, and the two volume limits share one range.
            ThrowIfOutOfRange(programConfig[ProgramConfigPropertyItemIds.BeepLevel_dB], min: 20, max: 140);
            ThrowIfOutOfRange(programConfig[ProgramConfigPropertyItemIds.BeepFrequency_Hz], min: 125, max: 6000);
            ThrowIfOutOfRange(programConfig[ProgramConfigPropertyItemIds.VolumeMin_dB], min: -48, max: 18);
            ThrowIfOutOfRange(programConfig[ProgramConfigPropertyItemIds.VolumeMax_dB], min: -48, max: 18);
        }

        private static void ThrowIfOutOfRange(PropertyItem propertyToCheck, decimal min, decimal max)
        {
            decimal value = propertyToCheck.GetDecimal();
            if (value < min || value > max)
            {
                // The message uses the property's Identifier, so one helper serves all four
                // checks.
                throw new ArgumentException($"ProgramConfig value out of range: {propertyToCheck.Identifier} must be between {min} and {max}");
            }
        }
    }
}
