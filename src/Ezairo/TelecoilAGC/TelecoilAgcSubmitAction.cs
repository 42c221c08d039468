/*
 * Sends the program's telecoil AGC settings to the device as one command recorded in the program
 * RAM history. The settings are validated first, then turned into six words: the enable flag, the
 * rising and falling time constants, the two input thresholds and the maximum gain. The thresholds
 * are offset by the front-input calibration mean and the telecoil offset before scaling. The word
 * list passes through PadOrTruncate(16) before sending, and the read action decodes level and gain
 * with the inverse of these formulas.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.TelecoilAGC
{
    internal class TelecoilAgcSubmitAction : EulearAction
    {
        public static int ActionIdentifier
        {
            get { return 0x800802; }
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.TelecoilAGC.TelecoilAgcSubmitActionIds.Action);
        }

        /// <summary>
        /// Returns no result items; its only effect is the command sent.
        /// </summary>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            CommandHistory commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            PropertyItem telecoilAgcModule = eulearActionParams.PropertyToActOn[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.TelecoilAgcModule];

            // Uses the same calibration mean and telecoil offset as the read action, so threshold
            // encoding and level decoding agree.
            decimal meanInputCalibrationValue = CalibrationScheme2Extensions.Scheme2FrontInputCal(eulearActionParams).Select(p => p.Y).Average();
            decimal telecoilCalibrationGain = EzairoTelecoilAgcModuleDefinition.GetTelecoilGainDifference(eulearActionParams);
            connectionAgent.SendData(ActionIdentifier, GetTelecoilAgcCommandData(telecoilAgcModule, meanInputCalibrationValue, telecoilCalibrationGain), commandHistory);

            return EmptyActionResult;
        }

        public override IEnumerable<string> GetTags()
        {
            yield return StandardTags.ProgramModuleSubmitAction;
        }

        public override bool IsPublic()
        {
            return false;
        }

        #region Command Data
        /// <summary>
        /// This method is not an iterator, so the range checks run when it is called, before
        /// SendData receives any data, and an out-of-range value stops the submit. The accepted
        /// ranges match the clamps used by the fitting-table record.
        /// </summary>
        internal static IEnumerable<long> GetTelecoilAgcCommandData(PropertyItem telecoilAgcModule, decimal meanInputCalibrations, decimal telecoilCalibrationGain)
        {
            bool enabled = telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.Enabled].AsBool();
            decimal riseTime = telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.RisingLevelTimeConstant_ms].AsNumeric().Value;
            decimal fallTime = telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.FallingLevelTimeConstant_ms].AsNumeric().Value;
            decimal lowerThreshold = telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.LowerInputThreshold_dBSPL].AsNumeric().Value;
            decimal upperThreshold = telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.UpperInputThreshold_dBSPL].AsNumeric().Value;
            decimal maxGain = telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.MaximumGain_dB].AsNumeric().Value;

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Rising level time constant", "ms", riseTime, 10, 10000);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Falling level time constant", "ms", fallTime, 10, 10000);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Lower input level threshold", "dB SPL", lowerThreshold, 30, 90);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Upper input level threshold", "dB SPL", upperThreshold, 30, 90);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("Maximum gain", "dB", maxGain, 0, 30);

            return GetTelecoilAgcCommandDataImpl(enabled, riseTime, fallTime, lowerThreshold, upperThreshold, maxGain, meanInputCalibrations, telecoilCalibrationGain)
                                            .PadOrTruncate(16);
        }

        private static IEnumerable<long> GetTelecoilAgcCommandDataImpl(bool enabled,
                                                                       decimal riseTime,
                                                                       decimal fallTime,
                                                                       decimal lowerThreshold,
                                                                       decimal upperThreshold,
                                                                       decimal maxGain,
                                                                       decimal meanInputCalibrations,
                                                                       decimal telecoilCalibrationGain)
        {
            // The word order is fixed: flag, rise, fall, lower, upper, gain. The flag is 1 or 0,
            // and the other settings are sent even when the module is disabled.
            yield return enabled ? 0x1 : 0x0;
            yield return GetTimeConstantWord(riseTime);
            // The falling constant is negated, so its value is negative: 1000 ms gives 25 / −1000
            // / 3.01 ≈ −0.0083.
            yield return GetTimeConstantWord(-fallTime);
            yield return GetInputLevelThresholdWord(lowerThreshold, meanInputCalibrations, telecoilCalibrationGain);
            yield return GetInputLevelThresholdWord(upperThreshold, meanInputCalibrations, telecoilCalibrationGain);
            yield return GetMaximumGainWord(maxGain);
        }

        /// <summary>
        /// The value is inversely proportional to the time constant: 100 ms gives 25 / 100 / 3.01 ≈
        /// 0.0831. That value is then converted with DecimalToFixedPointClipped in the shared
        /// format.
        /// </summary>
        private static long GetTimeConstantWord(decimal input_ms)
        {
            decimal floatValue = 25 / input_ms / 3.01M;
            return EzairoTelecoilAgcModuleDefinition.fixedPointType.DecimalToFixedPointClipped(floatValue);
        }

        /// <summary>
        /// The threshold is shifted by the calibration mean and the telecoil offset before scaling:
        /// 65 dB SPL with mean 10 and offset 0 gives 75 / 3.01 ≈ 24.92.
        /// </summary>
        private static long GetInputLevelThresholdWord(decimal threshold_dBSPL,
                                                         decimal meanInputCalibrationValue,
                                                         decimal telecoilCalibrationGain)
        {
            decimal floatValue = (threshold_dBSPL + meanInputCalibrationValue - telecoilCalibrationGain) / 3.01M;
            return EzairoTelecoilAgcModuleDefinition.fixedPointType.DecimalToFixedPointClipped(floatValue);
        }

        /// <summary>
        /// For example, 15 dB gives 15 / 3.01 ≈ 4.98, and the read action multiplies by 3.01 to get
        /// the gain back.
        /// </summary>
        private static long GetMaximumGainWord(decimal maximumGain)
        {
            decimal floatValue = (maximumGain / 3.01M);
            return EzairoTelecoilAgcModuleDefinition.fixedPointType.DecimalToFixedPointClipped(floatValue);
        }

        #endregion
    }
}
