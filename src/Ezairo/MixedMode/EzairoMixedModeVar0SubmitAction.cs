/*
 * Submits a program's mixed-mode configuration to the device. DoAction first validates the mic
 * input scale and its difference from the relevant calibration sensitivity. It then builds the
 * payload: a mixed-mode enable word and, only when the program's input module is the mixed-mode
 * module, a fixed-point mic-scale word. The words are sent with a single command against the
 * ProgramRAM command history, and nothing is returned. The action is not public and carries the
 * program-module submit tag.
 */
using System.Collections.Generic;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.History;
using System;

namespace TorreVik.Eulear.EulearApi.Ezairo.MixedMode
{
    internal class EzairoMixedModeVar0SubmitAction:EulearAction
    {
        private const int EzairoMixedModeVar0SubmitCommand = 0x800062;
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            Validate(eulearActionParams);
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory ramCommandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            // CalculateSubmitWords yields one or two words, and PadOrTruncate(16, 0) is applied to
            // them before sending.
            IEnumerable<long> submitValues = CalculateSubmitWords(eulearActionParams).PadOrTruncate(16, 0);
            connectionAgent.SendData(EzairoMixedModeVar0SubmitCommand, submitValues, ramCommandHistory);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.MixedMode.MixedModeSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        /// <summary>
        /// Checks MicInputScale_dB against -50 to 24 dB. It then checks MicInputScale minus the
        /// telecoil sensitivity when FrontAndTelecoil is selected, or minus the DAI sensitivity
        /// otherwise, against the same range. That difference is the one CalculateSubmitWords
        /// converts into a gain. For example, a scale of 10 dB with a DAI sensitivity of -20 dB
        /// gives 30 dB and fails. These checks run whatever the input module is.
        /// </summary>
        private static void Validate(EulearActionParams eulearActionParams)
        {
            PropertyGroup calibrationPropertyGroup = eulearActionParams.GetCalibrationPropertyGroup();
            PropertyItem mixedModeModule = eulearActionParams.PropertyToActOn[PropertyItemIds.MixedMode.MixedModePropertyItemIds.MixedModeModule];
            Choice mixedModeChoice = mixedModeModule[PropertyItemIds.MixedMode.MixedModePropertyItemIds.MixedMode].AsChoice().Value;
            decimal telecoilSensitivity = calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.TelecoilSensitivity_dB].GetDecimal();
            decimal daiSensitivity = calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.DaiSensitivity_dB].GetDecimal();
            decimal micInputScale = mixedModeModule[PropertyItemIds.MixedMode.MixedModePropertyItemIds.MicInputScale_dB].GetDecimal();
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("MicInputScale", "dB", micInputScale, -50, 24);

            if (mixedModeChoice.Equals(MixedModeChoice.FrontAndTelecoil))
            {
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("(MicInputScale - TelecoilSensitivity)", "dB", micInputScale - telecoilSensitivity, -50, 24);
            }
            else
            {
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("(MicInputScale - DaiSensitivity)", "dB", micInputScale - daiSensitivity, -50, 24);
            }
        }

        private static IEnumerable<long> CalculateSubmitWords(EulearActionParams eulearActionParams)
        {
            PropertyItem framework = eulearActionParams.PropertyToActOn;
            // Mixed mode counts as enabled when the selected input-module choice has the
            // mixed-mode module's identifier; word 0 carries this as 1 or 0.
            bool inputModuleIsMixedMode = framework[PropertyItemIds.Framework.StandardPropertyItemIds.InputModule].AsChoice().Value
                      .ChoiceIdentifier == PropertyItemIds.MixedMode.MixedModePropertyItemIds.MixedModeModule;
            long mixedModeEnabled = inputModuleIsMixedMode ? 1 : 0;
            List<long> submitValues = new List<long> { mixedModeEnabled };
            // The scale word is appended only when mixed mode is enabled, so a disabled program
            // yields a single 0 word before PadOrTruncate.
            if (inputModuleIsMixedMode)
            {
                PropertyGroup calibrationPropertyGroup = eulearActionParams.GetCalibrationPropertyGroup();
                PropertyItem mixedModeModule = framework[PropertyItemIds.MixedMode.MixedModePropertyItemIds.MixedModeModule];
                bool mixedModeComboSelected = mixedModeModule[PropertyItemIds.MixedMode.MixedModePropertyItemIds.MixedMode].AsChoice().Value
                    .Equals(MixedModeChoice.FrontAndTelecoil);
                // Same selection as in Validate: telecoil sensitivity for FrontAndTelecoil, DAI
                // sensitivity for any other mixed-mode choice.
                double micSensitivityToUse = mixedModeComboSelected
                                      ? (double) calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.TelecoilSensitivity_dB].GetDecimal()
                                      : (double) calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.DaiSensitivity_dB].GetDecimal();
                double frontScale = (double)mixedModeModule[PropertyItemIds.MixedMode.MixedModePropertyItemIds.MicInputScale_dB].GetDecimal();
                // Converts the dB difference to a linear gain, multiplies it by 524288, then
                // rounds and clips the result to 0 through 0x7fffff. For example, a front scale of
                // 10 dB with a sensitivity of 30 dB gives -20 dB, a gain of 0.1 and 52428.8, which
                // rounds to 52429. A 0 dB difference gives exactly 524288. Validate's 24 dB upper
                // bound gives about 8.31 million, which is below 8388607.
                int micScale =
                   (int)
                        CommonMath.ClipToLimits(
                          CommonMath.StandardRound(524288.0*Math.Pow(10, (frontScale - micSensitivityToUse)/20.0)), 0,
                            0x7fffff);
                submitValues.Add(micScale);
            }
          return submitValues;
        }
    }
}
