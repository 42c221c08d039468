/*
 * Public action that overwrites the preset-derived WNR advanced fields of one program with a
 * chosen suppression-strength preset. DoAction reads the program index and strength from the
 * action's properties and checks the index against NumPrograms. It then looks up the program by
 * its index string and writes the low-frequency bin count, both compression ratios, the single-mic
 * thresholds and the knee points. Time constant, dual-mic settings and Enabled are left as they
 * are. CreateActionDefinition declares the two inputs, with Medium as the default strength.
 */
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

using ActionIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR.WnrAdvancedSetValuesToPresetActionIds;
using Framework = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework.StandardPropertyItemIds;
using Path = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR.WnrAdvancedPropertyItemIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    internal class EzairoWnrVar1AdvancedSetValuesToPresetAction
        : EulearAction
    {
        public EzairoWnrVar1AdvancedSetValuesToPresetAction(int numFftBins, decimal sampleRate, int numPrograms)
        {
            this.NumFftBins = numFftBins;
            this.SampleRate = sampleRate;
            this.NumPrograms = numPrograms;
        }

        public int NumFftBins { get; private set; }

        public decimal SampleRate { get; private set; }

        public int NumPrograms { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var action = eulearActionParams.PropertyToActOn;
            // The cast truncates the decimal index: 2.9 becomes 2.
            var programIndex = (int)action[ActionIds.ProgramIndexToSet].GetDecimal();
            var wnrPresetChoice = (WnrSuppressionStrengthChoice)action[ActionIds.SuppressionStrength].AsChoice().Value;

            // Checked before the lookup, so an index outside 0 to NumPrograms - 1 is stopped here
            // rather than at the Programs group.
            this.ValidateSettings(programIndex);

            var program = eulearActionParams.DeviceToActOn.Properties[Framework.Programs][programIndex.ToString()];
            var wnrAdvancedModule = program[Path.WnrAdvancedModule];

            // Same lookup as the record action's preset matching. If the program's time constant
            // is 200 and its detection threshold is 75, its settings then match this preset and
            // encode in the simple layout.
            var preset = WnrPresets.GetPresetFor(wnrPresetChoice, this.NumFftBins, this.SampleRate);

            wnrAdvancedModule[Path.NumberOfLowFrequencySuppressionBins].SetDecimal(preset.NumLowFrequencySuppressionBins);
            wnrAdvancedModule[Path.LowFrequencyCompressionRatio].SetDecimal(preset.LowFrequencyCompressionRatio);
            wnrAdvancedModule[Path.HighFrequencyCompressionRatio].SetDecimal(preset.HighFrequencyCompressionRatio);

            var thresholds = preset.SingleMicDetectionThresholds.ToList();
            var singleMicDetectionThresholds = wnrAdvancedModule[Path.SingleMicDetectionThresholds_dBSPL];
            for (var i = 0; i < thresholds.Count; i++)
            {
                singleMicDetectionThresholds[i.ToString()].SetDecimal(thresholds[i]);
            }

            var kneePoints = preset.KneePoints.ToList();
            var compressionKneePoints = wnrAdvancedModule[Path.CompressionKneePoints_dBSPL];
            // Runs NumFftBins times, while the threshold loop above runs for however many values
            // the preset has.
            for (var i = 0; i < this.NumFftBins; i++)
            {
                compressionKneePoints[i.ToString()].SetDecimal(kneePoints[i]);
            }

            // The program's properties are changed in place, and no result items are returned.
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var properties = new PropertyItem[]
            {
                new ChoicePropertyItem(
                    ActionIds.SuppressionStrength,
                    WnrSuppressionStrengthChoice.AllChoices.Cast<Choice>(),
                    WnrSuppressionStrengthChoice.Medium),
                
                new NumericPropertyItem(ActionIds.ProgramIndexToSet),
            };

            return new PropertyGroup(ActionIds.Action, properties);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private void ValidateSettings(int programIndex)
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "WNR Advanced SetValuesToPresetAction ProgramIndex",
                string.Empty,
                programIndex,
                0M,
                this.NumPrograms - 1);
        }
    }
}
