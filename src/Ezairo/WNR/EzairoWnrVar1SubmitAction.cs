/*
 * Sends the basic wind-noise-reduction settings of a program to the device. Only enable, dual-mic
 * mode and the two dual-mic thresholds come from the WNR module. The suppression strength choice
 * picks a preset from WnrPresets for the current FFT size and sample rate. That preset supplies
 * the low-frequency bin count, the compression ratios, the detection thresholds and the knee
 * points. After the dual-mic values are checked, GetWnrSubCommands builds an
 * EzairoWnrVar1Calculator with a fixed 200 ms time constant, and DoAction writes each resulting
 * sub-command against the program RAM history. It uses the same action id as the advanced submit
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    internal class EzairoWnrVar1SubmitAction : EulearAction
    {
        /// <summary>
        /// Both values shape the FFT bin layout used for calibration, and both are passed to the
        /// preset lookup.
        /// </summary>
        public EzairoWnrVar1SubmitAction(int numFftBins, decimal sampleRateHz)
        {
            NumFftBins = numFftBins;
            SampleRateHz = sampleRateHz;
        }

        public int NumFftBins { get; private set; }
        public decimal SampleRateHz { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;
            var currentProgramHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            var commandPackets = GetWnrSubCommands(eulearActionParams);
            // One writer is made per packet because the command id is bound when the writer is
            // built; each packet's data goes in at offset 0.
            foreach (var commandPacket in commandPackets)
            {
                EzairoWriter16WordBlocksBlockIdStartBit18 writer = new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, currentProgramHistory, commandPacket.CommandId);
                writer.Write(0, commandPacket.Data);
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.WNR.WnrSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        private IEnumerable<EzairoWnrVar0Calculator.WnrSubCommand> GetWnrSubCommands(EulearActionParams eulearActionParams)
        {
            var wnrModule = eulearActionParams.PropertyToActOn[PropertyItemIds.WNR.WnrPropertyItemIds.WnrModule];

            var enabled = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.Enabled].AsBool();
            var dualMicModeEnabled = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicModeEnabled].AsBool();
            // The value is truncated toward zero before validation, so 127.9 passes as 127.
            var dualMicDetectionThreshold = (int)wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicDetectionThreshold_dBSPL].GetDecimal();
            var dualMicDetectionChiSquaredThreshold = wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.DualMicDetectionChiSquaredThreshold].GetDecimal();

            // The preset's values are not range checked here, whereas the advanced action
            // validates each of them.
            var combinedPreset = WnrPresets.GetPresetFor((WnrSuppressionStrengthChoice)(object)wnrModule[PropertyItemIds.WNR.WnrPropertyItemIds.SuppressionStrength].AsChoice().Value, NumFftBins, SampleRateHz);
            // The input mode is the decimal value of the first item returned by the registered
            // get-input-mode action.
            var inputMode = (int) eulearActionParams
                .ActionStore.GetEulearActionByName(PropertyItemIds.Framework.GetInputModeIdActionIds.Action)
                .DoAction(eulearActionParams).First().GetDecimal();

            // Only the dual-mic values are checked, and the check runs even when WNR is disabled.
            Validate(dualMicModeEnabled, inputMode, dualMicDetectionThreshold, dualMicDetectionChiSquaredThreshold);

            // Calibration is interpolated onto the FFT bins and truncated to int, and the gain
            // adjusts are truncated the same way.
            var inputCal = new FftBins(SampleRateHz, NumFftBins).InterpolateToBins(eulearActionParams.Scheme2FrontInputCal(false)).Select(x => (int) x).ToArray();
            var gainAdjusts = eulearActionParams.GetGainAdjusts().Select(x => (int) x).ToArray() ;
            const int suppressionTimeConstant = 200; // Stick to the hardcoded time constant for now.
            var wnrCalc = new EzairoWnrVar1Calculator(
                new FftBins(SampleRateHz, NumFftBins),
                inputCal,
                gainAdjusts,
                enabled,
                dualMicModeEnabled,
                dualMicDetectionThreshold,
                dualMicDetectionChiSquaredThreshold,
                suppressionTimeConstant,
                combinedPreset.NumLowFrequencySuppressionBins,
                combinedPreset.LowFrequencyCompressionRatio,
                combinedPreset.HighFrequencyCompressionRatio,
                combinedPreset.SingleMicDetectionThresholds.ToArray(),
                combinedPreset.KneePoints.ToArray());

            return wnrCalc.GetWnrSubCommands();
        }

        private void Validate(bool dualMicEnabled, int inputMode, int dualMicDetectionThreshold, decimal chiSquaredThreshold)
        {
            // Dual-mic mode requires input mode 4; when dual mic is off, any input mode is
            // accepted.
            if (dualMicEnabled && (inputMode != 4))
            {
                throw new InvalidOperationException("WNR DualMicEnabled can only be enabled if a dual mic input mode is used");
            }
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("WNR DualMicDetectionThreshold", "dBSPL", dualMicDetectionThreshold, 0, 127);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("WNR ChiSquaredThreshold", string.Empty, chiSquaredThreshold, 0.0m, 10.0m);
        }
    }
}
