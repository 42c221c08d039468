/*
 * Validates the MCE settings, builds the MCE parameter words and sends them to the device block by
 * block, logging each send to the ProgramRAM history. A disabled module sends a single word, 0. An
 * enabled module sends 1, then the offset, onset and expansion-ratio words, then exactly 14
 * expansion-threshold words. A WolverineMceCalculator computes those words from calibration, gain
 * adjusts, the user settings and a shaping table. The shaping table is chosen by FFT bin count and
 * sample rate. All words are built before the first send, so a missing shaping table throws before
 * anything reaches the device.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Wolverine.MCE
{
    internal class WolverineMceSubmitAction : EulearAction
    {
        public WolverineMceSubmitAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The ranges are checked even when MCE is disabled, so invalid stored values block a
            // disabled submit too.
            ValidateMceProperties(eulearActionParams);

            IEnumerable<long> submitWords = GetSubmitWords(eulearActionParams);
            // Blocker12By20BitToBytes splits the word list into the blocks sent below, one
            // SendData call per block.
            IEnumerable<IEnumerable<long>> blocks = new Blocker12By20BitToBytes().ToBlocks(submitWords);
            int letterH = 0x88;
            int blockNumber = 1;
            foreach (IEnumerable<long> block in blocks)
            {
                // Block numbers start at 1 and sit from bit 10 up, above the fixed low bits 0x88 |
                // 7 = 0x8F. Block 1 therefore uses command 0x48F and block 2 uses 0x88F.
                long mo = (letterH | 7) | blockNumber << 10;
                eulearActionParams.ConnectionAgent.SendData(mo, block, eulearActionParams.CommandHistories[CommandHistoryIds.ProgramRAM]);
                blockNumber++;
            }

            return EulearAction.EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.MCE.MceSubmitActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModuleSubmitAction };
        }

        public override bool IsPublic()
        {
            return false;
        }

        private IEnumerable<long> GetSubmitWords(EulearActionParams eulearActionParams)
        {
            PropertyItem mceModule = eulearActionParams.PropertyToActOn[PropertyItemIds.MCE.McePropertyItemIds.MceModule];
            bool enabled = mceModule[PropertyItemIds.MCE.McePropertyItemIds.Enabled].AsBool();

            var submitWords = new List<long>();

            if (!enabled)
            {
                // A disabled module sends only this word, and no calibration or shaping data is
                // loaded.
                submitWords.Add(0);
            }
            else
            {
                //load common resources
                PropertyGroup calibrationGroup = eulearActionParams.GetCalibrationPropertyGroup();
                IEnumerable<decimal> gainAdjusts = eulearActionParams.GetGainAdjusts();

                //get user configured settings
                int expansionThreshold_dBSPL = (int)mceModule[PropertyItemIds.MCE.McePropertyItemIds.ExpansionThreshold_dBSPL].GetDecimal();
                decimal expansionRatio_dB = mceModule[PropertyItemIds.MCE.McePropertyItemIds.ExpansionRatio].GetDecimal();
                int offsetTimeConstant_ms = (int)mceModule[PropertyItemIds.MCE.McePropertyItemIds.OffsetTimeConstant_ms].GetDecimal();
                int onsetTimeConstant_ms = (int)mceModule[PropertyItemIds.MCE.McePropertyItemIds.OnsetTimeConstant_ms].GetDecimal();
                // This throws InvalidOperationException for an unsupported bin count and sample
                // rate pair. It only runs when MCE is enabled.
                IEnumerable<decimal> expansionThresholdShaping = GetExpansionThresholdShapingAdjustments();

                WolverineMceCalculator mceCalc = new WolverineMceCalculator(
                    FftBins, calibrationGroup, gainAdjusts, expansionThreshold_dBSPL, expansionRatio_dB, onsetTimeConstant_ms, offsetTimeConstant_ms, expansionThresholdShaping);

                // Word order matters to the device: enabled flag, offset, onset, ratio, then
                // thresholds. The calculator's constructor takes offset before onset in the same
                // way.
                submitWords.Add(1);
                submitWords.Add(mceCalc.GetOffsetWord());
                submitWords.Add(mceCalc.GetOnsetWord());
                submitWords.Add(mceCalc.GetExpansionRatioWord());
                // The threshold section is forced to 14 words, zero-filled or cut. An enabled
                // submit is therefore always 18 words long.
                submitWords.AddRange(mceCalc.GetExpansionThresholdWords().PadOrTruncate(14, 0));
            }
            return submitWords;
        }

        private void ValidateMceProperties(EulearActionParams eulearActionParams)
        {
            PropertyItem mceModule = eulearActionParams.PropertyToActOn[PropertyItemIds.MCE.McePropertyItemIds.MceModule];
            // All bounds are inclusive. Threshold runs 20–80 dB SPL, ratio 0.20–1.00, onset 2–500
            // ms and offset 2–125 ms.
            ThrowIfOutOfRange(mceModule, PropertyItemIds.MCE.McePropertyItemIds.ExpansionThreshold_dBSPL, 20m, 80m);
            ThrowIfOutOfRange(mceModule, PropertyItemIds.MCE.McePropertyItemIds.ExpansionRatio, 0.20m, 1.00m);
            ThrowIfOutOfRange(mceModule, PropertyItemIds.MCE.McePropertyItemIds.OnsetTimeConstant_ms, 2m, 500m);
            ThrowIfOutOfRange(mceModule, PropertyItemIds.MCE.McePropertyItemIds.OffsetTimeConstant_ms, 2m, 125m);
        }

        /// <summary>
        /// The shaping tables have 8 entries for 16 bins, 10 for 32 bins and 14 for 64 bins.
        /// GetExpansionThresholdShapingAdjustments passes them unchanged to the calculator.
        /// </summary>
        private static readonly IEnumerable<decimal> Shape16Bins16000 = new[] { 10.0m, 7.2m, 0.3m, -9.0m, -12.0m, -12.8m, -13.8m, -11.9m };
        private static readonly IEnumerable<decimal> Shape32Bins16000 = new[] { 7.0m, 11.8m, 8.5m, 5.3m, 3.3m, -5.9m, -9.0m, -9.8m, -10.8m, -8.9m };
        private static readonly IEnumerable<decimal> Shape64Bins16000 = new[] { 7.0m, 7.0m, 11.8m, 11.8m, 8.5m, 8.5m, 5.3m, 5.3m, 6.3m, -2.9m, -6.0m, -6.8m, -7.8m, -5.9m };

        private static readonly IEnumerable<decimal> Shape16Bins12000 = new[] { 8.3m, 8.8m, 5.0m, -5.0m, -10.8m, -12.8m, -13.9m, -11.9m };
        private static readonly IEnumerable<decimal> Shape32Bins24000 = new[] { 10.7m, 11.8m, 7.2m, 0.6m, -0.9m, -7.3m, -8.8m, -9.9m, -10.9m, -9.0m };

        private IEnumerable<decimal> GetExpansionThresholdShapingAdjustments()
        {
            int numberOfBins = FftBins.NumberOfBins;
            decimal sampleRateHz = FftBins.SampleRateHz;

            // Rates are compared exactly as decimals, so each table matches only one precise rate.
            // 11640 Hz selects Shape16Bins12000 and 23270 Hz selects Shape32Bins24000.
            if (numberOfBins == 16 && sampleRateHz == 16000.0m)
            {
                return Shape16Bins16000;
            }
            else if (numberOfBins == 16 && sampleRateHz == 11640.0m)
            {
                return Shape16Bins12000;
            }
            else if (numberOfBins == 32 && sampleRateHz == 16000.0m)
            {
                return Shape32Bins16000;
            }
            else if (numberOfBins == 32 && sampleRateHz == 23270.0m)
            {
                return Shape32Bins24000;
            }
            else if (numberOfBins == 64 && sampleRateHz == 16000.0m)
            {
                return Shape64Bins16000;
            }

            throw new InvalidOperationException(string.Format("Cannot submit MCE. No shaping adjustments found for {0}bins {1}Hz", numberOfBins, sampleRateHz));
        }

        private static void ThrowIfOutOfRange(PropertyItem mceModule, string propertyItemId, decimal min, decimal max)
        {
            PropertyItem propertyItem = mceModule[propertyItemId];
            decimal value = propertyItem.GetDecimal();
            if (value < min || value > max)
            {
                // The message names the property ID and both inclusive bounds, but not the
                // rejected value.
                throw new ArgumentException(string.Format("MCE value out of range: {0} must be between {1} and {2}", propertyItemId, min, max));
            }
        }
    }
}
