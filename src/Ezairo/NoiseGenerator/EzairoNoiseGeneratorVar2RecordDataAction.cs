/*
 * Converts the noise generator module's settings to and from fitting-table record 33.
 * GetFittingTableItem bit-packs the settings only when the module is enabled and returns null
 * record data otherwise. SetFromFittingTable does the reverse: the record's presence decides
 * Enabled, and its bits are read back in exactly the order GenerateRecordData wrote them. The
 * layout is 1 mute bit, 7 level bits, two 5-bit filter response indexes, then two groups of five
 * taps at 17 bits each, 188 bits in all. Both custom tap groups are always stored, whatever filter
 * responses are chosen.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.NoiseGenerator
{
    internal class EzairoNoiseGeneratorVar2RecordDataAction : RecordDataAction
    {
        /// <summary>
        /// Supplies both the packer and the unpacker, so both directions use the same bit handling.
        /// </summary>
        private readonly VariableBitValuePackerFactory bitPackerFactory;
        private const int NoiseGenVar2RecordId = 33;

        public EzairoNoiseGeneratorVar2RecordDataAction(VariableBitValuePackerFactory bitPackerFactory)
        {
            this.bitPackerFactory = bitPackerFactory;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.NoiseGenerator.NoiseGeneratorRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            PropertyItem noiseGenModule = program[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.NoiseGeneratorModule];
            bool enabled = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.Enabled].AsBool();
            if (enabled)
            {
                // The false flag here matches the one passed to GetUnpacker in
                // SetFromFittingTable.
                var bitPacker = bitPackerFactory.GetPacker(false);
                IEnumerable<int> recordData = GenerateRecordData(noiseGenModule, bitPacker);
                return new FittingTableItem(recordId: NoiseGenVar2RecordId, recordData: recordData);
            }
            // A disabled module still yields an item with this record id, but with null data.
            return new FittingTableItem(recordId: NoiseGenVar2RecordId, recordData: null);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            PropertyItem noiseGenModule = program[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.NoiseGeneratorModule];
            // Only the first item with id 33 is used; any later duplicates are ignored.
            FittingTableItem fittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == NoiseGenVar2RecordId);
            var fittingTableRecordDataExists = fittingTableItem != null;
            if (fittingTableRecordDataExists)
            {
                // The record data is read in 16-bit units, the same width passed to GetPackedData
                // when packing.
                ExtractValuesFromRecordDataAndSetIntoPropertyItems(noiseGenModule, bitUnpacker: bitPackerFactory.GetUnpacker(fittingTableItem.RecordData, 16, false));
            }
            // Runs whether or not a record was found, so a table without record 33 turns the
            // module off and leaves its other values unchanged.
            noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.Enabled].SetBool(fittingTableRecordDataExists);
        }

        private static IEnumerable<int> GenerateRecordData(PropertyItem noiseGenModule, IVariableBitValuesPacker bitPacker)
        {
            bool externalAudioMuted = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.ExternalAudioMuted].AsBool();
            // The cast truncates toward zero, so 65.9 dB SPL is stored as 65; the 7-bit field then
            // holds 0 to 127.
            int dbSpl = (int)noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.Level_dBSPL].GetDecimal();
            // These Index values go into 5-bit fields, which hold 0 to 31.
            NoiseGeneratorFilterResponseChoice filterResponseChoice = (NoiseGeneratorFilterResponseChoice)noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.FilterResponse].AsChoice().Value;
            NoiseGeneratorFilterResponseChoice filterResponseChoice2 = (NoiseGeneratorFilterResponseChoice)noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.FilterResponse2].AsChoice().Value;

            int filterResponseIndex = filterResponseChoice.Index;
            int filterResponseIndex2 = filterResponseChoice2.Index;

            PropertyItem customFilterTaps = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTaps];
            PropertyItem customFilterTaps2 = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTaps2];

            // Field order and widths here must match
            // ExtractValuesFromRecordDataAndSetIntoPropertyItems bit for bit, or every later field
            // is read from shifted bits.
            bitPacker.AddValue(externalAudioMuted ? 1 : 0, 1);
            bitPacker.AddValue(dbSpl, 7);
            bitPacker.AddValue(filterResponseIndex, 5);
            bitPacker.AddValue(filterResponseIndex2, 5);

            // Group 1 must be packed before group 2, because the reader assigns the first five
            // taps it reads to CustomFilterTaps.
            AddCustomFilterTapsToBitPacker(bitPacker, customFilterTaps);
            AddCustomFilterTapsToBitPacker(bitPacker, customFilterTaps2);

            return bitPacker.GetPackedData(16);
        }

        private static void ExtractValuesFromRecordDataAndSetIntoPropertyItems(PropertyItem noiseGenModule, IVariableBitValuesUnpacker bitUnpacker)
        {
            bool externalAudioMuted = bitUnpacker.RetrieveBitsAsValue(1) != 0;
            int dbSpl = bitUnpacker.RetrieveBitsAsValue(7);
            int filterResponseIndex = bitUnpacker.RetrieveBitsAsValue(5);
            int filterResponseIndex2 = bitUnpacker.RetrieveBitsAsValue(5);

            // Taps are read in the order B0, B1, B2, A1, A2, the same order
            // AddCustomFilterTapsToBitPacker writes them.
            decimal filterItem1B0 = ExtractFilterTap(bitUnpacker);
            decimal filterItem1B1 = ExtractFilterTap(bitUnpacker);
            decimal filterItem1B2 = ExtractFilterTap(bitUnpacker);
            decimal filterItem1A1 = ExtractFilterTap(bitUnpacker);
            decimal filterItem1A2 = ExtractFilterTap(bitUnpacker);

            decimal filterItem2B0 = ExtractFilterTap(bitUnpacker);
            decimal filterItem2B1 = ExtractFilterTap(bitUnpacker);
            decimal filterItem2B2 = ExtractFilterTap(bitUnpacker);
            decimal filterItem2A1 = ExtractFilterTap(bitUnpacker);
            decimal filterItem2A2 = ExtractFilterTap(bitUnpacker);

            // The 5-bit indexes are looked up in AllChoices, so the order of that list decides
            // which choice each stored index restores.
            NoiseGeneratorFilterResponseChoice filterResponseChoice = NoiseGeneratorFilterResponseChoice.AllChoices[filterResponseIndex];
            NoiseGeneratorFilterResponseChoice filterResponseChoice2 = NoiseGeneratorFilterResponseChoice.AllChoices[filterResponseIndex2];

            noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.ExternalAudioMuted].SetBool(externalAudioMuted);
            noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.Level_dBSPL].SetDecimal(dbSpl);
            noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.FilterResponse].SetByChoice(filterResponseChoice);

            PropertyItem customFilterTaps = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTaps];
            customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB0].SetDecimal(filterItem1B0);
            customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB1].SetDecimal(filterItem1B1);
            customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB2].SetDecimal(filterItem1B2);
            customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA1].SetDecimal(filterItem1A1);
            customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA2].SetDecimal(filterItem1A2);

            noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.FilterResponse2].SetByChoice(filterResponseChoice2);

            PropertyItem customFilterTaps2 = noiseGenModule[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTaps2];
            customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB0].SetDecimal(filterItem2B0);
            customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB1].SetDecimal(filterItem2B1);
            customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB2].SetDecimal(filterItem2B2);
            customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA1].SetDecimal(filterItem2A1);
            customFilterTaps2[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA2].SetDecimal(filterItem2A2);
        }

        private static void AddCustomFilterTapsToBitPacker(IVariableBitValuesPacker bitPacker, PropertyItem customFilterTaps)
        {
            decimal b0 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB0].GetDecimal();
            decimal b1 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB1].GetDecimal();
            decimal b2 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapB2].GetDecimal();
            decimal a1 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA1].GetDecimal();
            decimal a2 = customFilterTaps[PropertyItemIds.NoiseGenerator.NoiseGeneratorPropertyItemIds.CustomFilterTapA2].GetDecimal();

            AddFilterTapToBitPacker(bitPacker, b0);
            AddFilterTapToBitPacker(bitPacker, b1);
            AddFilterTapToBitPacker(bitPacker, b2);
            AddFilterTapToBitPacker(bitPacker, a1);
            AddFilterTapToBitPacker(bitPacker, a2);
        }

        /// <summary>
        /// Stores a tap as 17 bits in sign-magnitude form: one sign bit, then the absolute value
        /// scaled by 10000 in 16 bits. That field holds 0 to 65535, so taps from -6.5535 to 6.5535
        /// fit. For example, -0.5 becomes -5000, with sign 1 and magnitude 5000.
        /// </summary>
        private static void AddFilterTapToBitPacker(IVariableBitValuesPacker bitPacker, decimal value)
        {
            // The tap is rounded to four decimal places before packing, so finer detail is lost in
            // a round trip.
            int scaledInt = (int)CommonMath.StandardRound(value * 10000, 0);
            int signBit = scaledInt < 0 ? 1 : 0;
            int value16Bit = System.Math.Abs(scaledInt);

            bitPacker.AddValue(signBit, 1);
            bitPacker.AddValue(value16Bit, 16);
        }

        /// <summary>
        /// Reverses AddFilterTapToBitPacker: sign 1 and magnitude 5000 give 5000 / 10000 * -1 =
        /// -0.5. A magnitude of 0 with sign 1 reads back as zero.
        /// </summary>
        private static decimal ExtractFilterTap(IVariableBitValuesUnpacker bitUnpacker)
        {
            decimal sign = bitUnpacker.RetrieveBitsAsValue(1) == 1 ? -1.0m : 1.0m;
            return ((decimal)bitUnpacker.RetrieveBitsAsValue(16)) / (decimal)10000 * sign;
        }
    }
}
