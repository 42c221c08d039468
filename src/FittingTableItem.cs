/*
 * Holds one fitting-table record, an integer ID with its data words, and gives it a hex text form.
 * The data may be null, which MergeWith treats as a request to remove that ID.
 */
using System.Collections.Generic;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi
{
    internal class FittingTableItem
    {
        public FittingTableItem(int recordId, IEnumerable<int> recordData)
        {
            RecordId = recordId;
            RecordData = recordData;
        }

        public int RecordId { get; private set; }
        public IEnumerable<int> RecordData { get; private set; }
        /// <summary>
        /// Prints the ID and each data word as 8-digit hex, or "null" when there is no data.
        /// </summary>
        public override string ToString()
        {
            return "0x" + RecordId.ToString("X8") +
                   ": " + (RecordData == null
                               ? "null"
                               : RecordData.ToCommaString(x => "0x" + x.ToString("X8")));
        }
    }
}
