/*
 * Submits the mixed mode settings to program RAM. It reads the first telecoil sensitivity value
 * from calibration, whether the input module choice is mixed mode, and the mic input scale. These
 * go to WolverineMixedModeCalculator, which validates them and returns a command ID and 20-bit
 * data words. The words are packed into bytes and sent on the program RAM command history. The
 * action is not public.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MixedMode;
using TorreVik.Eulear.Utilities;
using WordRepacker = TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.MixedMode
{
    internal class WolverineMixedModeSubmitAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            WolverineMixedModeCalculator.MixedModeCommandData submitData = ValidateAndGetSubmitWords(eulearActionParams);

            // Word20BitToBytes.Pack converts the calculator's words into the bytes SendData takes.
            IEnumerable<long> bytesToSend = WordRepacker.Word20BitToBytes.Pack(submitData.DataWords);

            CommandHistory submitCommandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            eulearActionParams.ConnectionAgent.SendData(submitData.CommandId, 
                bytesToSend, submitCommandHistory);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(MixedModeSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.ProgramModuleSubmitAction};
        }

        public override bool IsPublic()
        {
            return false;
        }

        private WolverineMixedModeCalculator.MixedModeCommandData ValidateAndGetSubmitWords(
            EulearActionParams eulearActionParams)
        {
            PropertyGroup calibration = eulearActionParams.GetCalibrationPropertyGroup();
            PropertyItem rootDeviceProperty = eulearActionParams.PropertyToActOn;

            // The mixed mode group is read whether or not mixed mode is selected. The enabled flag
            // is passed to the calculator instead of the submit being skipped.
            PropertyItem mixedModeModuleProperty = rootDeviceProperty[MixedModePropertyItemIds.MixedModeModule];

            decimal telecoilSensitivityCalValueFromCalibration
                = calibration[WolverineCalibrationIds.TcSens_dB1.ToString()].AsNumericCollection().Values[0];

            bool mixedModeEnabled
                = rootDeviceProperty[StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier.Equals(
                    MixedModePropertyItemIds.MixedModeModule);
            decimal micInputScaleDecibels = mixedModeModuleProperty[MixedModePropertyItemIds.MicInputScale_dB].GetDecimal();

            var calculator = new WolverineMixedModeCalculator(mixedModeEnabled, micInputScaleDecibels,
                telecoilSensitivityCalValueFromCalibration);

            // Validate runs before the command data is built, so nothing reaches the device if it
            // throws.
            calculator.Validate();

            return calculator.GetSubmitCommandData();
        }
    }
}
