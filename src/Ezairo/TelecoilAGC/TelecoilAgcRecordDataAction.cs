/*
 * Packs a program's telecoil AGC settings into fitting-table record 0x80 and unpacks them again. A
 * disabled module yields the record with null data. An enabled one yields two integer words: one
 * for the two time constants, and one for the two thresholds and the maximum gain. Each value is
 * rounded and clamped before packing so it fits its bit field. On reading, a missing record marks
 * the module disabled and leaves its other properties as they were, while a present record enables
 * it and restores every field.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.TelecoilAGC
{
    internal class TelecoilAgcRecordDataAction : RecordDataAction
    {
        private const int TelecoilAgcRecordId = 0x80;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.TelecoilAGC.TelecoilAgcRecordDataActionIds.Action);
        }

        #region FittingTable Record

        /// <summary>
        /// Stores a time constant in steps of 10 ms, clamped to 1–1000 (10–10000 ms). The maximum
        /// of 1000 fits in the 12-bit field left for the falling constant.
        /// </summary>
        private static int TruncateTimeConstant(NumericPropertyItem property)
        {
            int truncated = (int)CommonMath.StandardRound(property.Value / 10, 0);
            return Math.Max(Math.Min(1000, truncated), 1);
        }

        /// <summary>
        /// Clamps to 30–90, which fits the 8-bit field each threshold takes in the level word.
        /// </summary>
        private static int TrunacateLevelThreshold(NumericPropertyItem property)
        {
            int truncated = (int)CommonMath.StandardRound(property.Value, 0);
            return Math.Max(Math.Min(90, truncated), 30);
        }

        /// <summary>
        /// Clamps to 0–30 for the low byte of the level word.
        /// </summary>
        private static int TrunacateGain(NumericPropertyItem property)
        {
            int truncated = (int)CommonMath.StandardRound(property.Value, 0);
            return Math.Max(Math.Min(30, truncated), 0);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            PropertyItem telecoilAgcModule = program[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.TelecoilAgcModule];
            if (!telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.Enabled].AsBool())
            {
                return new FittingTableItem(TelecoilAgcRecordId, null);
            }

            // For example, rising 100 ms and falling 1000 ms become 10 and 100, so the word is (10
            // << 12) | 100 = 0xA064.
            int timeConstantWord = (TruncateTimeConstant(telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.RisingLevelTimeConstant_ms].AsNumeric()) << 12) |
                                     TruncateTimeConstant(telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.FallingLevelTimeConstant_ms].AsNumeric());

            // For example, thresholds of 65 and 65 with gain 15 give (65 << 16) | (65 << 8) | 15 =
            // 0x41410F.
            int levelWord = (TrunacateLevelThreshold(telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.LowerInputThreshold_dBSPL].AsNumeric()) << 16) |
                              (TrunacateLevelThreshold(telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.UpperInputThreshold_dBSPL].AsNumeric()) << 8) |
                               TrunacateGain(telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.MaximumGain_dB].AsNumeric());
            return new FittingTableItem(TelecoilAgcRecordId, new[] { timeConstantWord, levelWord });
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            FittingTableItem telecoilAgcRecord = fittingTableItems.FirstOrDefault(i => i.RecordId == TelecoilAgcRecordId);
            PropertyItem telecoilAgcModule = program[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.TelecoilAgcModule];
            if (telecoilAgcRecord == null)
            {
                telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.Enabled].SetBool(false);
                return;
            }

            telecoilAgcModule[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.Enabled].SetBool(true);
            // Two words are read in the order GetFittingTableItem writes them: time constants
            // first, then levels and gain.
            IEnumerator<int> recordDataEnumerator = telecoilAgcRecord.RecordData.GetEnumerator();
            recordDataEnumerator.MoveNext();
            SetFirstFittingTableWord(telecoilAgcModule, recordDataEnumerator.Current);
            recordDataEnumerator.MoveNext();
            SetSecondFittingTableWord(telecoilAgcModule, recordDataEnumerator.Current);
        }

        private static void SetFirstFittingTableWord(PropertyItem module, int word)
        {
            // Reverses the packing: 0xA064 >> 12 gives 10 and 0xA064 & 0xFFF gives 100, which
            // scale back to 100 and 1000 ms. Anything lost to rounding at packing time is not
            // recovered.
            int risingTimeConstant = word >> 12;
            int fallingTimeConstant = word & 0xFFF;
            module[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.RisingLevelTimeConstant_ms].SetDecimal(risingTimeConstant * 10);
            module[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.FallingLevelTimeConstant_ms].SetDecimal(fallingTimeConstant * 10);
        }

        private static void SetSecondFittingTableWord(PropertyItem module, int word)
        {
            // The lower threshold takes the bits from bit 16 up, the upper threshold bits 8–15,
            // and the maximum gain bits 0–7, so 0x41410F gives 65, 65 and 15.
            int lowerInputThreshold = word >> 16;
            int upperInputThreshold = (word >> 8) & 0xFF;
            int maximumGain = word & 0xFF;
            module[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.LowerInputThreshold_dBSPL].SetDecimal(lowerInputThreshold);
            module[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.UpperInputThreshold_dBSPL].SetDecimal(upperInputThreshold);
            module[PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.MaximumGain_dB].SetDecimal(maximumGain);
        }
        #endregion
    }
}
