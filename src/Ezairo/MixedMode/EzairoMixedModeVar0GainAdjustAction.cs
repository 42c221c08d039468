/*
 * Produces the per-FFT-bin gain adjustment for mixed mode as one value repeated for every bin. The
 * value is zero unless the program's input module choice is the mixed-mode module. When it is, the
 * value comes from the calibration group: the telecoil sensitivity for FrontAndTelecoil, otherwise
 * the DAI sensitivity.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.MixedMode
{
    using System.Collections.Generic;
    using System.Linq;

    using PropertyItems;

    using static PropertyItems.Choices.MixedModeChoice;
    using static PropertyItems.PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds;
    using static PropertyItems.PropertyItemIds.Framework.StandardInternalActionIds;
    using static PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
    using static PropertyItems.PropertyItemIds.MixedMode.MixedModePropertyItemIds;
    using static PropertyItems.PropertyItemIds.MixedMode.MixedModeRecordDataActionIds;

    /// <summary>
    /// Mixed mode gain adjust action.
    /// </summary>
    internal class EzairoMixedModeVar0GainAdjustAction : GainAdjustAction
    {
        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(MixedModeModule + GainAdjustActionSuffix);
        }

        /// <inheritdoc />
        public override IEnumerable<decimal> GetGainAdjust(EulearActionParams eulearActionParams, int numFftBins)
        {
            var adjustment = 0m;

            var program = eulearActionParams.PropertyToActOn;
            bool isInputModuleChoiceMixedMode =
                program[InputModule].AsChoice().Value.ChoiceIdentifier == MixedModeModule;

            if (isInputModuleChoiceMixedMode)
            {
                var mixedModeChoice = program[MixedModeModule][MixedMode].AsChoice().Value;
                var calibration = eulearActionParams.GetCalibrationPropertyGroup();

                // Any choice other than FrontAndTelecoil, including FrontAndDai, takes the DAI
                // sensitivity.
                adjustment = mixedModeChoice.Equals(FrontAndTelecoil)
                                 ? calibration[TelecoilSensitivity_dB].GetDecimal()
                                 : calibration[DaiSensitivity_dB].GetDecimal();
            }

            // A numFftBins of 0 gives an empty sequence.
            return Enumerable.Repeat(adjustment, numFftBins);
        }
    }
}
