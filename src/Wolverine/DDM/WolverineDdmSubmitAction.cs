/*
 * Sends the program's input-module settings to device command 47 as 20-bit words, logged under the
 * ProgramRAM command history. The first word is 1 when the selected input module is the DDM
 * module, otherwise 0. Only in the first case do ten more words follow. WolverineDdmCalculator
 * computes them from the DDM properties, the FftBins given at construction and the calibration
 * group. ValidateDdm runs before any word is built, so out-of-range settings throw before anything
 * is sent. Validation reads the DDM group even when another input module is selected.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;
using WordRepacker = TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.DDM
{
    internal class WolverineDdmSubmitAction : EulearAction
    {
        /// <summary>
        /// Maps each fixed polar pattern to the weighting passed to the calculator, from 0 for
        /// BiDirectional to 1 for OmniDirectional. A pattern missing from this map makes the lookup
        /// throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<PolarPatternChoice, Double> PolarPatternChoiceIndexToDirectionalWeightingMap =
            new Dictionary<PolarPatternChoice, Double>
            {
                {PolarPatternChoice.BiDirectional, 0},
                {PolarPatternChoice.HyperCardioid, .25},
                {PolarPatternChoice.SuperCardioid, .375},
                {PolarPatternChoice.Cardioid, .5},
                {PolarPatternChoice.OmniDirectional, 1}
            };

        public WolverineDdmSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ValidateDdm(eulearActionParams);
            var submitWords = GetSubmitWords(eulearActionParams);
            var packedBytes = WordRepacker.Word20BitToBytes.Pack(submitWords);
            eulearActionParams.ConnectionAgent.SendData(47, packedBytes,
                eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM]);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(DdmSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        private IEnumerable<Int64> GetSubmitWords(EulearActionParams eulearActionParams)
        {
            var inputIsDdm = eulearActionParams.PropertyToActOn[StandardPropertyItemIds.InputModule].AsChoice().Value
                .ChoiceIdentifier == DdmPropertyItemIds.DdmModule;
            // This flag word is always sent, so a non-DDM program produces a one-word packet.
            var submitWords = new List<Int64> { inputIsDdm ? 1 : 0 };

            if (inputIsDdm)
            {
                var ddmProperties = eulearActionParams.PropertyToActOn[DdmPropertyItemIds.DdmModule];
                // Decimal-to-int casts drop the fraction, so a 150.9 Hz cutoff is sent as 150.
                var compensatingFilterCutoffFrequency =
                    (int)ddmProperties[DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz].GetDecimal();
                var adaptionFilterTimeConstant =
                    (int)ddmProperties[DdmPropertyItemIds.AdaptionFilterTimeConstant_ms].GetDecimal();
                var omniThresholdDb = (int)ddmProperties[DdmPropertyItemIds.OmniThreshold_dBSPL].GetDecimal();
                var crossoverFrequency =
                    (int)ddmProperties[DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz].GetDecimal();
                var openEarModeEnabled = ddmProperties[DdmPropertyItemIds.OpenEarModeEnabled].AsBool();
                var ddmMode = ddmProperties[DdmPropertyItemIds.DdmMode].AsChoice().Value;
                var fixedPolarPatternChoice =
                    (PolarPatternChoice)ddmProperties[DdmPropertyItemIds.FixedPolarPattern].AsChoice().Value;
                // Any mode other than AdaptiveDirectionalMic is passed to the calculator as
                // non-adaptive.
                var isAdaptive = ddmMode.Equals(DdmModeChoice.AdaptiveDirectionalMic);
                var directionalWeightingValue = PolarPatternChoiceIndexToDirectionalWeightingMap[fixedPolarPatternChoice];

                var calculator = new WolverineDdmCalculator(
                    FftBins,
                    eulearActionParams.GetCalibrationPropertyGroup(),
                    omniThresholdDb,
                    crossoverFrequency,
                    openEarModeEnabled,
                    isAdaptive,
                    directionalWeightingValue,
                    compensatingFilterCutoffFrequency,
                    adaptionFilterTimeConstant);

                // These ten words go out in exactly this order after the flag word; reordering
                // these calls reorders the packet.
                submitWords.Add(calculator.GetOmniDirectionalGainWord());
                submitWords.Add(calculator.GetCompensatingFilterFeedbackGainWord());
                submitWords.Add(calculator.GetOmniThresholdWord());
                submitWords.Add(calculator.GetAdaptionFilterFeedbackGainWord());
                submitWords.Add(calculator.GetMicMatchGainWord());
                submitWords.Add(calculator.GetHighPassFilterCoefficientB1Word());
                submitWords.Add(calculator.GetHighPassFilterCoefficientB0Word());
                submitWords.Add(calculator.GetHighPassFilterCoefficientA1Word());
                submitWords.Add(calculator.GetAdaptionEnabledWord());
                submitWords.Add(calculator.GetFixedPolarPatternWord());
            }

            return submitWords;
        }

        private void ValidateDdm(EulearActionParams eulearActionParams)
        {
            var ddmProperties = eulearActionParams.PropertyToActOn[DdmPropertyItemIds.DdmModule];

            // Bounds are inclusive, matching the < and > checks in ThrowIfOutOfRange: 40 and 100
            // dB pass, 39.9 throws.
            ThrowIfOutOfRange(ddmProperties[DdmPropertyItemIds.OmniThreshold_dBSPL], 40, 100);
            ThrowIfOutOfRange(ddmProperties[DdmPropertyItemIds.OpenEarModeCutoffFrequency_Hz], 500, 2500);
            ThrowIfOutOfRange(ddmProperties[DdmPropertyItemIds.CompensatingFilterCutoffFrequency_Hz], 100, 200);
            ThrowIfOutOfRange(ddmProperties[DdmPropertyItemIds.AdaptionFilterTimeConstant_ms], 1, 1000);
        }

        /// <summary>
        /// Checks the raw decimal before any int cast. A value like 100.5 fails here even though
        /// GetSubmitWords would have truncated it to 100.
        /// </summary>
        private static void ThrowIfOutOfRange(PropertyItem propertyToCheck, decimal min, decimal max)
        {
            var value = propertyToCheck.GetDecimal();
            if (value < min || value > max)
            {
                throw new ArgumentException(
                    string.Format(
                        "DdmModule value out of range: {0} must be between {1} and {2}",
                        propertyToCheck.Identifier,
                        min,
                        max));
            }
        }
    }
}
