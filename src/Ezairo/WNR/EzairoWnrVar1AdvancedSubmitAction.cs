/*
 * Pushes the advanced wind-noise-reduction settings of one program to the device. DoAction calls
 * GetWnrSubCommands, which reads every tuning value directly from the advanced module and asks
 * another registered action for the input mode. It then checks all the values in Validate and
 * passes them, with interpolated input calibration and gain adjusts, to EzairoWnrVar1Calculator.
 * The calculator's sub-commands are written one by one against the program RAM command history. No
 * preset is looked up: every parameter, including the suppression time constant, comes from the
 * module's own properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    internal class EzairoWnrVar1AdvancedSubmitAction : EulearAction
    {
        /// <summary>
        /// numFftBins sets the FFT layout used to interpolate calibration and the upper bound
        /// NumFftBins - 1 that Validate applies to the low-frequency bin count.
        /// </summary>
        public EzairoWnrVar1AdvancedSubmitAction(int numFftBins, decimal sampleRate)
        {
            NumFftBins = numFftBins;
            SampleRate = sampleRate;
        }

        public int NumFftBins { get; private set; }

        public decimal SampleRate { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;
            var currentProgramHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            // GetWnrSubCommands validates before it builds the calculator, so an out-of-range
            // value throws before the loop writes anything.
            var commandPackets = GetWnrSubCommands(eulearActionParams);
            foreach (var commandPacket in commandPackets)
            {
                // A new writer is made for each packet because the command id is bound when the
                // writer is built. Each packet's data is written from offset 0, and the writer is
                // given the program RAM history.
                var writer = new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, currentProgramHistory, commandPacket.CommandId);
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
            var wnrModule = eulearActionParams.PropertyToActOn[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.WnrAdvancedModule];

            var enabled = wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.Enabled].AsBool();
            var dualMicModeEnabled = wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.DualMicModeEnabled].AsBool();
            // Casting a decimal to int truncates toward zero, so a threshold of 45.9 dB SPL
            // becomes 45 before it is range checked.
            var dualMicDetectionThreshold = (int)wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.DualMicDetectionThreshold_dBSPL].GetDecimal();
            var dualMicDetectionChiSquaredThreshold = wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.DualMicDetectionChiSquaredThreshold].GetDecimal();
            var suppressionTimeConstant = (int)wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.SuppressionTimeConstant_ms].GetDecimal();
            var numLowFrequencySuppressionBins = (int)wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.NumberOfLowFrequencySuppressionBins].GetDecimal();
            var lowFrequencyCompressionRatio = wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.LowFrequencyCompressionRatio].GetDecimal();
            var highFrequencyCompressionRatio = wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.HighFrequencyCompressionRatio].GetDecimal();
            // Both threshold groups are read as PropertyGroups, and each child is truncated to int
            // in group order; nothing here checks how many entries they hold.
            var suppressionThresholds = ((PropertyGroup)(object)wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.SingleMicDetectionThresholds_dBSPL]).Select(p => (int)p.GetDecimal()).ToArray();
            var kneePoints = ((PropertyGroup)(object)wnrModule[PropertyItemIds.WNR.WnrAdvancedPropertyItemIds.CompressionKneePoints_dBSPL]).Select(p => (int)p.GetDecimal()).ToArray();

            // The input mode is the decimal value of the first item returned by the registered
            // get-input-mode action; an empty result would make First throw.
            var inputMode = (int) eulearActionParams
                .ActionStore.GetEulearActionByName(PropertyItemIds.Framework.GetInputModeIdActionIds.Action)
                .DoAction(eulearActionParams).First().GetDecimal();

            // Validation runs whether or not WNR is enabled, so out-of-range values throw even for
            // a disabled module.
            Validate(dualMicModeEnabled, inputMode, dualMicDetectionThreshold, dualMicDetectionChiSquaredThreshold,
                suppressionTimeConstant, numLowFrequencySuppressionBins, lowFrequencyCompressionRatio,
                highFrequencyCompressionRatio, suppressionThresholds, kneePoints);

            // Front input calibration is interpolated onto this FFT layout's bins, and each value
            // is truncated to an int, as are the gain adjusts on the next line.
            var inputCal = new FftBins(SampleRate, NumFftBins).InterpolateToBins(eulearActionParams.Scheme2FrontInputCal(false)).Select(x => (int) x).ToArray();
            var gainAdjusts = eulearActionParams.GetGainAdjusts().Select(x => (int) x).ToArray();
            var wnrCalc = new EzairoWnrVar1Calculator(
                new FftBins(SampleRate, NumFftBins),
                inputCal,
                gainAdjusts,
                enabled,
                dualMicModeEnabled,
                dualMicDetectionThreshold,
                dualMicDetectionChiSquaredThreshold,
                suppressionTimeConstant,
                numLowFrequencySuppressionBins,
                lowFrequencyCompressionRatio,
                highFrequencyCompressionRatio,
                suppressionThresholds,
                kneePoints);

            return wnrCalc.GetWnrSubCommands();
        }

        private void Validate(bool dualMicEnabled, int inputMode, int dualMicDetectionThreshold, decimal chiSquaredThreshold,
            int suppressionTimeConstant, int numLowFrequencySuppressionBins, decimal lowFrequencyCompressionRatio,
            decimal highFrequencyCompressionRatio, IEnumerable<int> singleMicDetectionThresholds, IEnumerable<int> compressionKneePoints)
        {
            // Dual-mic mode is accepted only with input mode 4; with dual mic off, any input mode
            // passes.
            if (dualMicEnabled && (inputMode != 4))
            {
                throw new InvalidOperationException("WNR Advanced DualMicEnabled can only be enabled if a dual mic input mode is used");
            }

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("WNR Advanced DualMicDetectionThreshold", "dBSPL",
                dualMicDetectionThreshold, 0, 127);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("WNR Advanced ChiSquaredThreshold", string.Empty,
                chiSquaredThreshold, 0.0m, 10.0m);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("WNR Advanced SuppressionTimeConstant", "ms",
                suppressionTimeConstant, 2, 2000);

            // The upper bound follows the FFT size: with 64 bins, the allowed count runs from 1 to
            // 63.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "WNR Advanced NumberOfLowFrequencySuppressionBins", string.Empty,
                numLowFrequencySuppressionBins, 1, NumFftBins - 1);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("WNR Advanced LowFrequencyCompressionRatio", string.Empty,
                lowFrequencyCompressionRatio, 1.0m, 10.0m);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("WNR Advanced HighFrequencyCompressionRatio", string.Empty,
                highFrequencyCompressionRatio, 1.0m, 10.0m);

            // Each element of both lists is checked against the 0 to 127 dB SPL limits.
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(singleMicDetectionThresholds, 0, 127, "dBSPL",
                "WNR Advanced SingleMicDetectionThresholds");

            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(compressionKneePoints, 0, 127, "dBSPL",
                "WNR Advanced CompressionKneePoints");
        }
    }
}
