/*
 * Builds the DDM variant 2 submit data from the current property values and calibration, then
 * writes it to the device. DoAction reads settings from the DDM module property group and the
 * input-module choice, and derives its calibration inputs. It then builds an EzairoDdm2Calculator,
 * validates it, and passes the calculator's command id and data words to a block writer tied to
 * the ProgramRAM command history. The action carries the program-module submit tag and is not
 * public.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using TorreVik.Eulear.Utilities;

using TorreVik.Eulear.EulearApi.PropertyItems;

using CommandHistoryIds = TorreVik.Eulear.EulearApi.History.CommandHistoryIds;

using DdmPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM.DdmPropertyItemIds;

using DdmSubmitActionIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM.DdmSubmitActionIds;

using Framework = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi.Ezairo.DDM
{
    internal class EzairoDdm2SubmitAction : EulearAction
    {
        /// <summary>
        /// These FftBins supply the bin count and sample rate used by every word the calculator
        /// derives.
        /// </summary>
        public EzairoDdm2SubmitAction(FftBins fftBins)
        {
            this.FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItems.PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            EzairoDdmCalculatorCommon.SubmitCommandData submitCommandData = GetSubmitCommandData(eulearActionParams);

            var writer = new EzairoWriter16WordBlocksBlockIdStartBit18(
                eulearActionParams.ConnectionAgent,
                eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM],
                submitCommandData.CommandId);

            // Writes the whole data sequence from offset 0 under the command id the calculator
            // chose; the action then returns EmptyActionResult, so no property items come back.
            writer.Write(0, submitCommandData.Data);

            return EmptyActionResult;
        }

        public override PropertyItems.PropertyGroup CreateActionDefinition()
        {
            return new PropertyItems.PropertyGroup(DdmSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new string[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        private EzairoDdmCalculatorCommon.SubmitCommandData GetSubmitCommandData(EulearActionParams eulearActionParams)
        {
            PropertyItems.PropertyItem ddmModulePropertyItem = eulearActionParams.PropertyToActOn[DdmPropertyItemIds.DdmModule];

            // DDM counts as enabled only when the selected input module's choice identifier is the
            // DDM module. Any other selection sends a disabled word, while the remaining settings
            // are still computed and written.
            bool ddmEnabled = eulearActionParams.PropertyToActOn[Framework.StandardPropertyItemIds.InputModule]
                .AsChoice().Value.ChoiceIdentifier == DdmPropertyItemIds.DdmModule;
            decimal omniThreshold_dBSPL = ddmModulePropertyItem[DdmPropertyItemIds.OmniThreshold_dBSPL].GetDecimal();
            bool openEarModeEnabled = ddmModulePropertyItem[DdmPropertyItemIds.OpenEarModeEnabled].AsBool();
            decimal openEarModeCutoffFrequencyHz = ddmModulePropertyItem[DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].GetDecimal();
            decimal compensatingFilterCutoffFrequencyHz = ddmModulePropertyItem[DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].GetDecimal();
            decimal adaptionFilterTimeConstantMilliseconds = ddmModulePropertyItem[DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].GetDecimal();
            bool omniThresholdAppliesToFixedDirectionalMic = ddmModulePropertyItem[DdmPropertyItemIds.OmniThresholdAppliesToFixedDirectionalMic].AsBool();
            // Any mode choice other than AdaptiveDirectionalMic maps to FixedDirectionalMic.
            EzairoDdmCalculatorCommon.DdmMode ddmMode = ddmModulePropertyItem[DdmPropertyItemIds.DdmMode].AsChoice().Value.Equals(PropertyItems.Choices.DdmModeChoice.AdaptiveDirectionalMic)
                ? EzairoDdmCalculatorCommon.DdmMode.AdaptiveDirectionalMic
                : EzairoDdmCalculatorCommon.DdmMode.FixedDirectionalMic;
            // The pattern choice's Index is cast straight to FdmPolarPattern, so the choice order
            // must match the enum values 0–4. An index outside that range would reach the default
            // branch of GetFixedDirectionalMicPatternWord.
            EzairoDdmCalculatorCommon.FdmPolarPattern polarPattern = (EzairoDdmCalculatorCommon.FdmPolarPattern)((PropertyItems.Choices.PolarPatternChoice)
                ddmModulePropertyItem[DdmPropertyItemIds.FixedPolarPattern].AsChoice().Value).Index;

            PropertyItems.PropertyGroup calibrationPropertyGroup = eulearActionParams.GetCalibrationPropertyGroup();
            // The front input calibration is interpolated onto this action's FFT bins and reduced
            // to one average, while the rear calibration is read as a single value for
            // micSensitivity.
            decimal averageInputCal = FftBins.InterpolateToBins(CalibrationScheme2Extensions.Scheme2FrontInputCal(eulearActionParams, false)).Average();
            decimal micDelayMicroSeconds =
                calibrationPropertyGroup[Framework.CalibrationScheme2PropertyItemIds.MicDelay_us].GetDecimal();
            decimal micSensitivity = CalibrationScheme2Extensions.Scheme2SingleRearInputCal(eulearActionParams, false);

            var calculator = new EzairoDdm2Calculator(
                FftBins,
                ddmEnabled,
                omniThreshold_dBSPL,
                openEarModeEnabled,
                openEarModeCutoffFrequencyHz,
                ddmMode,
                polarPattern,
                compensatingFilterCutoffFrequencyHz,
                adaptionFilterTimeConstantMilliseconds,
                omniThresholdAppliesToFixedDirectionalMic,
                false,
                micDelayMicroSeconds,
                micSensitivity,
                averageInputCal);

            // Validation comes before the submit data is produced, so out-of-range settings throw
            // before anything is written.
            calculator.Validate();

            return calculator.GetDdm2SubmitData();
        }

    }
}
