/*
 * Builds the first-generation DDM submit data from a program's DDM settings and calibration, and
 * writes it to the device's program RAM. DoAction asks GetSubmitCommandData for the command. It
 * then hands the data to a writer bound to the connection agent, the ProgramRAM command history
 * and the command ID, writing from offset 0. GetSubmitCommandData gathers the DDM properties, the
 * mic delay, a rear-input calibration value and the average front-input calibration over the FFT
 * bins. It passes them to EzairoDdm1Calculator, validates the calculator and returns its gen 1
 * submit data. The action is tagged as a program module submit action and is not public.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.DDM
{
    using System.Collections.Generic;
    using System.Linq;
    using PropertyItems;
    using PropertyItems.Choices;
    using Utilities;
    using static EzairoDdmCalculatorCommon;
    using static PropertyItems.PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds;
    using static PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
    using static History.CommandHistoryIds;
    using PropertyItemIds = PropertyItems.PropertyItemIds;

    /// <summary>
    /// Represents a submit action for Ezairo DDM gen 1.
    /// </summary>
    internal class EzairoDdm1SubmitAction : EulearAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoDdm1SubmitAction"/> class.
        /// </summary>
        /// <param name="fftBins">The FFT bins.</param>
        public EzairoDdm1SubmitAction(FftBins fftBins)
        {
            this.FftBins = fftBins;
        }

        /// <summary>
        /// Gets the FFT bins.
        /// </summary>
        public FftBins FftBins { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The command ID and the data both come from the calculator, so the writer can only be
            // built after they are known.
            var submitCommandData = this.GetSubmitCommandData(eulearActionParams);
            var writer = new EzairoWriter16WordBlocksBlockIdStartBit18(
                eulearActionParams.ConnectionAgent,
                eulearActionParams.CommandHistories[ProgramRAM],
                submitCommandData.CommandId);
            writer.Write(0, submitCommandData.Data);

            // Nothing is read back from the device, so the action returns the empty result.
            return EmptyActionResult;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.DDM.DdmSubmitActionIds.Action);
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        /// <inheritdoc />
        public override bool IsPublic()
        {
            return false;
        }

        /// <summary>
        /// Gets the submit command data.
        /// </summary>
        /// <param name="eulearActionParams">The Eulear action params.</param>
        /// <returns>
        /// The submit command data.
        /// </returns>
        private SubmitCommandData GetSubmitCommandData(EulearActionParams eulearActionParams)
        {
            // The DDM properties below are read and passed on even when DDM is not the input
            // module. The calculator receives this flag rather than the action skipping the work.
            var ddmEnabled = eulearActionParams.PropertyToActOn[InputModule].AsChoice().Value.ChoiceIdentifier == PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule;

            var ddmModule = eulearActionParams.PropertyToActOn[PropertyItemIds.DDM.DdmPropertyItemIds.DdmModule];
            var omniThreshold = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThreshold_dBSPL].GetDecimal();
            var openEarModeEnabled = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeEnabled].AsBool();
            var openEarModeCutoffFrequencyHz = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].GetDecimal();
            var compensatingFilterCutoffFrequencyHz = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].GetDecimal();
            var adaptionFilterTimeConstantMilliseconds = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].GetDecimal();
            var omniThresholdAppliesToFdm = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.OmniThresholdAppliesToFixedDirectionalMic].AsBool();
            var ddmModeChoice = ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.DdmMode].AsChoice().Value;
            // Any mode choice other than adaptive maps to the fixed mode.
            var ddmMode = ddmModeChoice.Equals(DdmModeChoice.AdaptiveDirectionalMic) ? DdmMode.AdaptiveDirectionalMic : DdmMode.FixedDirectionalMic;
            var fixedPolarPatternChoice = (PolarPatternChoice)ddmModule[PropertyItemIds.DDM.DdmPropertyItemIds.FixedPolarPattern].AsChoice().Value;
            // The choice's index is cast straight to FdmPolarPattern, so the enum values must
            // follow the order of the polar pattern choices. The record data actions store this
            // same index.
            var fdmPolarPattern = (FdmPolarPattern)fixedPolarPatternChoice.Index;

            var calibrationPropertyGroup = eulearActionParams.GetCalibrationPropertyGroup();
            var inputCalData = eulearActionParams.Scheme2FrontInputCal(false);
            // The front input calibration is interpolated onto the FFT bins and averaged to one
            // value. The calculator gets only this single average, not the per-bin data.
            var averageInputCal = this.FftBins.InterpolateToBins(inputCalData).Average();

            var micDelay_us = calibrationPropertyGroup[MicDelay_us].GetDecimal();
            var micSensitivity = eulearActionParams.Scheme2SingleRearInputCal(false);
            var calculator = new EzairoDdm1Calculator(
                this.FftBins,
                ddmEnabled,
                omniThreshold,
                openEarModeEnabled,
                openEarModeCutoffFrequencyHz,
                ddmMode,
                fdmPolarPattern,
                compensatingFilterCutoffFrequencyHz,
                adaptionFilterTimeConstantMilliseconds,
                omniThresholdAppliesToFdm,
                micDelay_us,
                micSensitivity,
                averageInputCal);
            // Validate is called before the submit data is built, and DoAction writes only after
            // this method returns.
            calculator.Validate();

            return calculator.GetDdm1SubmitData();
        }
    }
}
