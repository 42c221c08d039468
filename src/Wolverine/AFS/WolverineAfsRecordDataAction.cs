/*
 * Converts AFS program settings to and from fitting-table record 12. Writing packs the mode word,
 * suppression time, low frequency and high frequency as 8, 8, 16 and 16 bits into a 16-byte
 * record. Reading unpacks the same widths in the same order, so the two methods must always change
 * together. A disabled program is stored as record 12 with null data. It reads back as disabled
 * when the record is absent or its data is null. Mode conversion goes through
 * WolverineAfsSubmitCommand, so the record and the submit command share one mode-word mapping.
 */
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.AFS
{
    internal class WolverineAfsRecordDataAction : RecordDataAction
    {
        private const int RecordId = 12;

        private readonly VariableBitValuePackerFactory bitPackerFactory;

        public WolverineAfsRecordDataAction(VariableBitValuePackerFactory bitPackerFactory)
        {
            this.bitPackerFactory = bitPackerFactory;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(AfsRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var afs = new AfsPropertiesInterpreter((PropertyGroup)program);

            if (!afs.Enabled)
            {
                // Disabled programs still emit record 12, but with null data. SetFromFittingTable
                // turns that back into Enabled = false.
                return new FittingTableItem(RecordId, null);
            }

            // The same false flag is passed to GetUnpacker below; the two calls must agree for the
            // bytes to round-trip.
            IVariableBitValuesPacker packer = bitPackerFactory.GetPacker(false);

            // These four fields take 8 + 8 + 16 + 16 = 48 bits, six bytes of the 16 requested
            // below. SetFromFittingTable must read them in this order with these widths.
            packer.AddValue(ToInt(afs.Mode), 8);
            packer.AddValue(ToInt(afs.SuppressionTime_s), 8);
            packer.AddValue(ToInt(afs.LowFrequencyHz), 16);
            packer.AddValue(ToInt(afs.HighFrequencyHz), 16);
            const int desiredByteCount = 16;
            return new FittingTableItem(RecordId, packer.GetPackedData(desiredByteCount));
        }

        private static int ToInt(AfsModeChoice afsModeChoice)
        {
            // Stores the device mode word rather than the choice's own value, so the record holds
            // exactly what the submit command would send.
            return (int)WolverineAfsSubmitCommand.GetModeWordForMode(afsModeChoice);
        }

        private static int ToInt(decimal doubleValue)
        {
            // Decimals go through double into CommonMath.StandardRound instead of a plain cast,
            // which would drop the fraction.
            return CommonMath.StandardRound((double) doubleValue);
        }

        public override void SetFromFittingTable(
            System.Collections.Generic.IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var afs = new AfsPropertiesInterpreter((PropertyGroup)program);
            // Only the first record with id 12 is used; any later duplicates are ignored.
            var fittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == RecordId);
            // Enabled is set before any data is read. A missing record therefore disables the
            // program and leaves mode, time and frequencies as they were.
            afs.Enabled = fittingTableItem != null && fittingTableItem.RecordData != null;

            if (!afs.Enabled)
            {
                return;
            }

            // The 16-byte length matches desiredByteCount in GetFittingTableItem.
            IVariableBitValuesUnpacker unpacker = bitPackerFactory.GetUnpacker(fittingTableItem.RecordData, 16, false);

            afs.Mode = FromInt(unpacker.RetrieveBitsAsValue(8));
            afs.SuppressionTime_s = unpacker.RetrieveBitsAsValue(8);
            afs.LowFrequencyHz = unpacker.RetrieveBitsAsValue(16);
            afs.HighFrequencyHz = unpacker.RetrieveBitsAsValue(16);
        }

        private static AfsModeChoice FromInt(int modeWord)
        {
            return WolverineAfsSubmitCommand.GetModeForModeWord(modeWord);
        }
    }

}
