/*
 * Writes a program's wind noise reduction configuration to device RAM. GetWnrSubCommands reads the
 * module settings and picks a preset from the suppression strength, FFT bin count and sample rate.
 * It then checks the dual-mic setting against the current input mode, gathers calibration and gain
 * data, and passes it all to EzairoWnrVar0Calculator. DoAction writes each resulting sub-command's
 * data, starting at offset 0, into the block named by its command id, logging to the ProgramRAM
 * command history. The action is tagged as a program-module submit action and reports itself as
 * not public.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;
using System.Linq;
using PropertyIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR.WnrPropertyItemIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    internal class EzairoWnrVar0SubmitAction : EulearAction
    {
        /// <summary>
        /// Bin count and sample rate are fixed per instance; they select the preset and size the
        /// FftBins used for interpolation and by the calculator.
        /// </summary>
        public EzairoWnrVar0SubmitAction(int numFftBins, decimal sampleRateHz)
        {
            NumFftBins = numFftBins;
            SampleRateHz = sampleRateHz;
        }

        public int NumFftBins { get; private set; }
        public decimal SampleRateHz { get; private set; }

        public override IEnumerable<PropertyItems.PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory writer16RamBlockHistory = eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM];

            IEnumerable<EzairoWnrVar0Calculator.WnrSubCommand> subCommands = GetWnrSubCommands(eulearActionParams);
            // Sub-commands are written one after another in the order the calculator yields them,
            // and each gets its own writer.
            foreach (EzairoWnrVar0Calculator.WnrSubCommand subCommand in subCommands)
            {
                EzairoWriter16WordBlocksBlockIdStartBit18 command =
                    new EzairoWriter16WordBlocksBlockIdStartBit18(connectionAgent, writer16RamBlockHistory, subCommand.CommandId);

                command.Write(0, subCommand.Data);
            }

            // No property items are produced; the action only writes to the device.
            return EmptyActionResult;
        }

        public override PropertyItems.PropertyGroup CreateActionDefinition()
        {
            return new PropertyItems.PropertyGroup(PropertyItemIds.WNR.WnrSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new string[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        private IEnumerable<EzairoWnrVar0Calculator.WnrSubCommand> GetWnrSubCommands(EulearActionParams eulearActionParams)
        {
            PropertyItems.PropertyItem module = eulearActionParams.PropertyToActOn[PropertyIds.WnrModule];
            // The enabled flag goes to the calculator rather than stopping the write, so a
            // disabled module still produces sub-commands.
            bool enabled = module[PropertyIds.Enabled].AsBool();
            bool dualMicsEnabled = module[PropertyIds.DualMicModeEnabled].AsBool();
            PropertyItems.Choices.WnrSuppressionStrengthChoice suppressionStrength = (PropertyItems.Choices.WnrSuppressionStrengthChoice)module[PropertyIds.SuppressionStrength].AsChoice().Value;

            WnrPreset preset = WnrPresets.GetPresetFor(suppressionStrength, NumFftBins, SampleRateHz);

            // The input mode comes from running the registered input-mode action and taking the
            // decimal of its first result as an integer id.
            PropertyItems.PropertyItem inputModeIdResultData = eulearActionParams.ActionStore.GetEulearActionByName(PropertyItemIds.Framework.GetInputModeIdActionIds.Action).DoAction(eulearActionParams).First();
            int inputModeIdValue = (int)inputModeIdResultData.GetDecimal();

            // Validation runs before any calibration is read, so a dual-mic setting that conflicts
            // with the input mode throws before any command is built or written.
            Validate(dualMicsEnabled, inputModeIdValue);

            // Front calibration is interpolated onto the FFT bins and truncated to whole numbers
            // per bin, while the rear calibration stays one decimal value.
            int[] frontInputCal = new FftBins(SampleRateHz, NumFftBins)
                .InterpolateToBins(CalibrationScheme2Extensions.Scheme2FrontInputCal(eulearActionParams, false))
                .Select(x => (int)x)
                .ToArray();

            // Casting to int truncates any fractional gain adjustment toward zero.
            int[] gainAdjusts = eulearActionParams.GetGainAdjusts()
                .Select(x => (int)x)
                .ToArray();
            decimal rearInputCal = CalibrationScheme2Extensions.Scheme2SingleRearInputCal(eulearActionParams, false);

            // Dual-mic detection threshold and suppression time constant are fixed here. The other tuning
            // values come from the preset chosen by strength, bin count and sample rate.
            var wnrCalculator = new EzairoWnrVar0Calculator(new FftBins(SampleRateHz, NumFftBins), frontInputCal, rearInputCal,
                gainAdjusts, enabled, dualMicsEnabled, dualMicDetectionThreshold: 75, suppressionTimeConstantms: 200,
                numLowFrequencySuppressionBins: preset.NumLowFrequencySuppressionBins,
                lowFrequencyCompressionRatio: preset.LowFrequencyCompressionRatio,
                highFrequencyCompressionRatio: preset.HighFrequencyCompressionRatio,
                singleMicDetectionThresholds: preset.SingleMicDetectionThresholds.ToArray(),
                kneePoints: preset.KneePoints.ToArray());

            return wnrCalculator.GetWnrSubCommands();
        }

        private void Validate(bool dualMicEnabled, int inputMode)
        {
            // Only an enabled dual mic is checked; with dual mic off, any input mode is accepted.
            if (dualMicEnabled)
            {
                if (inputMode != (int)FrameworkInputMode.DUAL_MIC)
                {
                    throw new System.InvalidOperationException("WNR DualMicEnabled can only be enabled if a dual mic input mode is used");
                }
            }
        }
    }
}
