/*
 * Converts the WNR advanced settings of one program to and from fitting table record 31, packed as
 * 24-bit words. On the way out, GetRecordData returns null when the module is disabled. It returns
 * a one-word simple layout when the settings equal one of the suppression-strength presets, and
 * otherwise a longer advanced layout tagged with the Medium strength. On the way in,
 * SetFromFittingTable looks for record 31, decodes it by word count (one word means simple, more
 * means advanced) and then sets Enabled from whether the record carried data. The encoders and
 * decoders must keep the same field order, bit widths and padding formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

using TorreVik.Eulear.Utilities;

using Path = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR.WnrAdvancedPropertyItemIds;
using RecordDataActionIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR.WnrRecordDataActionIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    // NOTE Restriction: this action must not actually change the record data it emits.
    // This method, therefore, has been configured to emit the exact same record data as the
    // WnrSetValuesToPresetAction.  This will allow us to use WnrAdvanced as the default model going forward,
    // without requiring any audiologists to take action or have any fitting changes.
    // By leaving the record ID and as many fields constant as possible, we retain this property.
    // If you feel the need to change anything down the road, consider what this means to the record data that
    // audiologists will already see in fittings (such as the QuickToggle or T-coil), then make the smallest change
    // you can to fulfill the desired improvement.
    internal class EzairoWnrVar1AdvancedRecordDataAction : RecordDataAction
    {
        /// <summary>
        /// Bits in the advanced layout before the knee points: the 19 simple-layout bits (1 + 4 + 7
        /// + 7) plus 7 + 12 + 8 + 8 + 8 for the repeated detection threshold, time constant,
        /// low-frequency bin count and the two compression ratios.
        /// </summary>
        private const int NumberOfBitsInAdvancedRecordDataBeforeCompressionKneePoints = 62;
        /// <summary>
        /// Both layouts use this one ID, so only the word count tells them apart when decoding.
        /// </summary>
        private const int WnrVar1AdvancedRecordId = 31;

        private readonly VariableBitValuePackerFactory bitPackerFactory;

        public EzairoWnrVar1AdvancedRecordDataAction(
            int numFftBins,
            decimal sampleRate,
            VariableBitValuePackerFactory bitPackerFactory)
        {
            this.NumFftBins = numFftBins;
            this.SampleRate = sampleRate;
            this.bitPackerFactory = bitPackerFactory;
        }

        /// <summary>
        /// Sets how many knee points are packed, unpacked and written, and is passed with
        /// SampleRate to WnrPresets when presets are looked up.
        /// </summary>
        public int NumFftBins { get; private set; }

        public decimal SampleRate { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            // The definition holds only the action ID, so this action takes no parameters.
            var nullAction = new PropertyGroup(RecordDataActionIds.Action);
            return nullAction;
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var wnrAdvancedModule = program[Path.WnrAdvancedModule];
            // Null when the module is disabled, so the item then carries no data, which
            // SetFromFittingTable reads back as disabled.
            var recordData = GetRecordData(wnrAdvancedModule);

            var result = new FittingTableItem(WnrVar1AdvancedRecordId, recordData);
            return result;
        }

        /// <summary>
        /// The enabled flag comes only from whether a record with this ID and with data is present.
        /// Any other records in the table are ignored.
        /// </summary>
        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var wnrAdvancedModule = program[Path.WnrAdvancedModule];
            // If several records carry ID 31, only the first is used.
            var wnrAdvancedRecord = fittingTableItems.FirstOrDefault(x => x.RecordId == WnrVar1AdvancedRecordId);
            var enabled = wnrAdvancedRecord != null && wnrAdvancedRecord.RecordData != null;

            if (enabled)
            {
                this.SetFromRecordData(
                    wnrAdvancedModule,
                    wnrAdvancedRecord.RecordData);
            }

            // Written after decoding, so a missing record changes nothing but Enabled and keeps
            // the other fields as they were.
            wnrAdvancedModule[Path.Enabled].SetBool(enabled);
        }

        private IEnumerable<int> GetRecordData(PropertyItem wnrAdvancedModule)
        {
            if (!wnrAdvancedModule[Path.Enabled].AsBool())
            {
                // NOTE, we may need to revisit this, since Eularclient 8.5 does not completely support
                // "disabled" WNR.  We believe the correct behavior for 8.6 and Ezairo 4.3 is that
                // they follow what occurs when a feature module is 
                // disabled as indicated by a record size of 1 word, a record ID and a zero.
                return null;
            }

            // Values go into 24-bit words in the factory's byte order. SetFromRecordData unpacks
            // with the same word size and header flag, so the two must change together.
            var packer = this.bitPackerFactory.GetPacker(true);
            // An exact match with a preset selects the one-word simple layout, which stores only
            // the strength word and lets the decoder rebuild the other fields from that preset.
            var wnrPresetChoice = FindMatchedPreset(wnrAdvancedModule);
            // The Medium word in the advanced layout is skipped when decoding, so it has no effect
            // on the values read back.
            if (wnrPresetChoice == null)
            {
                // Default to Medium
                this.AddRecordDataAdvanced(
                    wnrAdvancedModule,
                    packer,
                    WnrSuppressionStrengthChoice.Medium);
            }
            else
            {
                this.AddRecordDataSimple(wnrAdvancedModule, packer, wnrPresetChoice);
            }

            // Simple data is 19 bits and fits one 24-bit word, while advanced data spans several
            // words, which is how SetFromRecordData tells them apart.
            return packer.GetPackedData(24);
        }

        private WnrSuppressionStrengthChoice FindMatchedPreset(
            PropertyItem wnrAdvancedModule)
        {
            // Choices are tried in AllChoices order and the first match wins. Null means no preset
            // matched, and the caller then uses the advanced layout.
            foreach (var preset in WnrSuppressionStrengthChoice.AllChoices)
            {
                var wnrPreset = WnrPresets.GetPresetFor(preset, this.NumFftBins, this.SampleRate);
                if (MatchesPreset(wnrAdvancedModule, wnrPreset))
                {
                    return preset;
                }
            }

            return null;
        }

        private static bool MatchesPreset(PropertyItem wnrAdvancedModule, WnrPreset wnrPreset)
        {
            // Uses &= rather than an early return, so every scalar property is read even after a
            // mismatch. The result is true only if every check holds.
            var results = true;

            // These two are compared with fixed values rather than preset fields. The simple
            // decoder restores the time constant as 200 for the same reason.
            results &= wnrAdvancedModule[Path.SuppressionTimeConstant_ms].GetDecimal() == 200M;
            results &= wnrAdvancedModule[Path.DualMicDetectionThreshold_dBSPL].GetDecimal() == 75M;
            results &= wnrAdvancedModule[Path.NumberOfLowFrequencySuppressionBins].GetDecimal() ==
                       wnrPreset.NumLowFrequencySuppressionBins;
            results &= wnrAdvancedModule[Path.LowFrequencyCompressionRatio].GetDecimal() ==
                       wnrPreset.LowFrequencyCompressionRatio;
            results &= wnrAdvancedModule[Path.HighFrequencyCompressionRatio].GetDecimal() ==
                       wnrPreset.HighFrequencyCompressionRatio;

            var singleMicDetectionThresholdsGroup = wnrAdvancedModule[Path.SingleMicDetectionThresholds_dBSPL];
            // Compares only as many entries as the preset supplies, preset index i against group
            // key i, so any further entries in the group are not checked.
            var doesSingleMicDetectionThresholdsMatch = wnrPreset.SingleMicDetectionThresholds.Select(
                (x, i) => singleMicDetectionThresholdsGroup[i.ToString()].GetDecimal() == x);

            results &= doesSingleMicDetectionThresholdsMatch.All(x => x);

            var compressionKneePointsGroup = wnrAdvancedModule[Path.CompressionKneePoints_dBSPL];
            var doCompressionKneePointsMatch = wnrPreset.KneePoints.Select(
                (x, i) => compressionKneePointsGroup[i.ToString()].GetDecimal() == x);

            results &= doCompressionKneePointsMatch.All(x => x);

            return results;
        }

        private void AddRecordDataSimple(
            PropertyItem wnrAdvancedModule,
            IVariableBitValuesPacker packer,
            WnrSuppressionStrengthChoice wnrPresetChoice)
        {
            // Simple layout, which also forms the first 19 bits of the advanced layout: a 1-bit
            // dual-mic flag, a 4-bit strength word, a 7-bit chi-squared threshold and a 7-bit
            // detection threshold.
            packer.AddValue((wnrAdvancedModule[Path.DualMicModeEnabled].AsBool()) ? 1 : 0, 1);
            packer.AddValue(GetSuppressionStrengthRecordDataWord(wnrPresetChoice), 4);
            // Scaled by 10 and truncated to keep one decimal place: 2.57 becomes 25 and decodes as
            // 2.5. Seven bits hold 0 to 127, that is 0.0 to 12.7.
            packer.AddValue(
                (int)(wnrAdvancedModule[Path.DualMicDetectionChiSquaredThreshold].GetDecimal() * 10),
                7);
            // Only whole dB SPL are stored, and the cast drops any fraction.
            packer.AddValue(
                (int)wnrAdvancedModule[Path.DualMicDetectionThreshold_dBSPL].GetDecimal(),
                7);
        }

        private void AddRecordDataAdvanced(
            PropertyItem wnrAdvancedModule,
            IVariableBitValuesPacker packer,
            WnrSuppressionStrengthChoice wnrPresetChoice)
        {
            this.AddRecordDataSimple(wnrAdvancedModule, packer, wnrPresetChoice);
            // The detection threshold is written a second time here, and SetFromRecordDataAdvanced
            // reads and discards this copy.
            packer.AddValue(
                (int)wnrAdvancedModule[Path.DualMicDetectionThreshold_dBSPL].GetDecimal(),
                7);
            // 12 bits allow 0 to 4095 ms.
            packer.AddValue(
                (int)wnrAdvancedModule[Path.SuppressionTimeConstant_ms].GetDecimal(),
                12);
            packer.AddValue(
                (int)wnrAdvancedModule[Path.NumberOfLowFrequencySuppressionBins].GetDecimal(),
                8);
            // Ratios are stored in tenths like the chi-squared threshold: 1.5 becomes 15, and 8
            // bits give 0.0 to 25.5.
            packer.AddValue(
                (int)(wnrAdvancedModule[Path.LowFrequencyCompressionRatio].GetDecimal() * 10),
                8);
            packer.AddValue(
                (int)(wnrAdvancedModule[Path.HighFrequencyCompressionRatio].GetDecimal() * 10),
                8);

            // One 7-bit value per group entry in enumeration order. The padding below is computed
            // for NumFftBins entries, so the group must hold exactly that many for the thresholds
            // to start on a word boundary.
            foreach (var compressionKneePoint in
                (PropertyGroup)wnrAdvancedModule[Path.CompressionKneePoints_dBSPL])
            {
                packer.AddValue((int)compressionKneePoint.GetDecimal(), 7);
            }

            var bitsBeforePadding = NumberOfBitsInAdvancedRecordDataBeforeCompressionKneePoints + (this.NumFftBins * 7);
            // Rounds up to the next multiple of 24. With 16 FFT bins, 62 + 112 = 174 bits rounds
            // to 192, so 18 zero bits are added; with 22 bins the 216 bits are already aligned and
            // the padding is 0.
            var zeroByteAlignmentPadding = ((bitsBeforePadding + 23) / 24 * 24) - bitsBeforePadding;
            packer.AddValue(0, zeroByteAlignmentPadding);

            foreach (var singleMicDetectionThreshold in
                (PropertyGroup)wnrAdvancedModule[Path.SingleMicDetectionThresholds_dBSPL])
            {
                // 8 bits each, 0 to 255. The decoder reads as many values as the module's
                // threshold group holds.
                packer.AddValue((int)singleMicDetectionThreshold.GetDecimal(), 8);
            }
        }

        private void SetFromRecordData(PropertyItem wnrAdvancedModule, IEnumerable<int> recordData)
        {
            // Materialized once so it can both be counted and handed to the unpacker.
            var enumeratedRecordData = recordData.ToList();
            var unpacker = this.bitPackerFactory.GetUnpacker(enumeratedRecordData, 24, true);

            // A single 24-bit word can only hold the 19-bit simple layout, so anything longer is
            // treated as advanced.
            if (enumeratedRecordData.Count == 1)
            {
                this.SetFromRecordDataSimple(wnrAdvancedModule, unpacker);
            }
            else
            {
                this.SetFromRecordDataAdvanced(wnrAdvancedModule, unpacker);
            }
        }

        private void SetFromRecordDataSimple(PropertyItem wnrAdvancedModule, IVariableBitValuesUnpacker unpacker)
        {
            var dualMicModeEnabled = unpacker.RetrieveBitsAsValue(1) != 0;
            // The 1-based word written by GetSuppressionStrengthRecordDataWord.
            var suppressionStrengthRecordDataWord = unpacker.RetrieveBitsAsValue(4);
            // Undoes the times-10 scaling: 25 becomes 2.5.
            var dualMicDetectionChiSquaredThreshold = (unpacker.RetrieveBitsAsValue(7) / 10.0M);
            var dualMicDetectionThreshold = unpacker.RetrieveBitsAsValue(7);

            // NOTE 3_3_1_35282.  It is UNCLEAR how this setting influenced lowFrequencyCompressionRatio
            // and kneePoints in Eularclient 8.5.  However, as the byte align value specified in the
            // SpecialEzairoRecordDataDefinitionMethods class is a "7", indicating the use of all
            // the bits and leaving nothing to align, the defaults should remain unchanged.

            var preset = WnrPresets.GetPresetFor(
                GetChoiceFromSuppressionStrengthRecordDataWord(suppressionStrengthRecordDataWord),
                this.NumFftBins,
                this.SampleRate);

            // Every field the simple layout leaves out comes from the preset for the decoded
            // strength.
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
            // Loops NumFftBins times, so the preset's knee point list must hold at least that many
            // values.
            for (var i = 0; i < this.NumFftBins; i++)
            {
                compressionKneePoints[i.ToString()].SetDecimal(kneePoints[i]);
            }

            wnrAdvancedModule[Path.DualMicModeEnabled].SetBool(dualMicModeEnabled);
            wnrAdvancedModule[Path.DualMicDetectionChiSquaredThreshold].SetDecimal(dualMicDetectionChiSquaredThreshold);
            wnrAdvancedModule[Path.DualMicDetectionThreshold_dBSPL].SetDecimal(dualMicDetectionThreshold);
            // Fixed at 200 ms, the value MatchesPreset requires for data to be written in the
            // simple layout.
            wnrAdvancedModule[Path.SuppressionTimeConstant_ms].SetDecimal(200M);
        }

        private void SetFromRecordDataAdvanced(PropertyItem wnrAdvancedModule, IVariableBitValuesUnpacker unpacker)
        {
            var dualMicModeEnabled = unpacker.RetrieveBitsAsValue(1) != 0;
            // Strength word skipped, because the advanced layout carries every field explicitly.
            unpacker.RetrieveBitsAsValue(4);
            var dualMicDetectionChiSquaredThreshold = (unpacker.RetrieveBitsAsValue(7) / 10.0M);
            var dualMicDetectionThreshold = unpacker.RetrieveBitsAsValue(7);
            // Skips the repeated detection threshold written by AddRecordDataAdvanced.
            unpacker.RetrieveBitsAsValue(7);

            var suppressionTimeConstantMs = unpacker.RetrieveBitsAsValue(12);
            var numLowFrequencySuppressionBins = unpacker.RetrieveBitsAsValue(8);
            var lowFrequencyCompressionRatio = (unpacker.RetrieveBitsAsValue(8) / 10.0M);
            var highFrequencyCompressionRatio = (unpacker.RetrieveBitsAsValue(8) / 10.0M);
            var compressionKneePoints = new List<int>();
            for (var i = 0; i < this.NumFftBins; i++)
            {
                compressionKneePoints.Add(unpacker.RetrieveBitsAsValue(7));
            }

            var bitsBeforePadding =
                NumberOfBitsInAdvancedRecordDataBeforeCompressionKneePoints + (this.NumFftBins * 7);
            var zeroByteAlignmentPadding = ((bitsBeforePadding + 23) / 24 * 24) - bitsBeforePadding;
            // Same padding formula as the encoder. If the two differ, the thresholds are read from
            // the wrong bits.
            unpacker.RetrieveBitsAsValue(zeroByteAlignmentPadding);

            var singleMicDetectionThresholds = (PropertyGroup)wnrAdvancedModule[Path.SingleMicDetectionThresholds_dBSPL];
            // The threshold count comes from the module's existing group, not from the record
            // length.
            var numSingleMicDetectionThresholds = singleMicDetectionThresholds.Count();
            var singleMicDetectionThresholdValues = new List<int>();
            for (var i = 0; i < numSingleMicDetectionThresholds; i++)
            {
                singleMicDetectionThresholdValues.Add(unpacker.RetrieveBitsAsValue(8));
            }

            // All fields are unpacked before any is written, so the module is changed only after
            // the whole record has been read.
            wnrAdvancedModule[Path.DualMicModeEnabled].SetBool(dualMicModeEnabled);
            wnrAdvancedModule[Path.DualMicDetectionChiSquaredThreshold].SetDecimal(dualMicDetectionChiSquaredThreshold);
            wnrAdvancedModule[Path.DualMicDetectionThreshold_dBSPL].SetDecimal(dualMicDetectionThreshold);
            wnrAdvancedModule[Path.SuppressionTimeConstant_ms].SetDecimal(suppressionTimeConstantMs);
            wnrAdvancedModule[Path.NumberOfLowFrequencySuppressionBins].SetDecimal(numLowFrequencySuppressionBins);
            wnrAdvancedModule[Path.LowFrequencyCompressionRatio].SetDecimal(lowFrequencyCompressionRatio);
            wnrAdvancedModule[Path.HighFrequencyCompressionRatio].SetDecimal(highFrequencyCompressionRatio);

            for (var i = 0; i < numSingleMicDetectionThresholds; i++)
            {
                singleMicDetectionThresholds[i.ToString()].SetDecimal(singleMicDetectionThresholdValues[i]);
            }

            var wnrCompressionKneePointsGroup = wnrAdvancedModule[Path.CompressionKneePoints_dBSPL];
            for (var i = 0; i < this.NumFftBins; i++)
            {
                wnrCompressionKneePointsGroup[i.ToString()].SetDecimal(compressionKneePoints[i]);
            }
        }


        private static int GetSuppressionStrengthRecordDataWord(WnrSuppressionStrengthChoice choice)
        {
            // 1-based: the choice at index 0 is written as 1, which leaves 0 unused in the 4-bit
            // field.
            return choice.Index + 1;
        }

        private static WnrSuppressionStrengthChoice GetChoiceFromSuppressionStrengthRecordDataWord(int suppressionStrengthRecordDataWord)
        {
            // Reverses the +1 offset, so word 1 maps back to the first choice.
            return WnrSuppressionStrengthChoice.AllChoices[suppressionStrengthRecordDataWord - 1];
        }
    }
}
