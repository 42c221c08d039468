/*
 * Converts ISS settings to and from fitting-table record 23. Whether the record is present is what
 * carries the enabled flag. An enabled program writes one word holding the integer threshold in dB
 * SPL. A disabled program writes the record with null data.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine.ISS

{
    internal class WolverineIssRecordDataAction : RecordDataAction
    {
        private const int WolverineIssRecordId = 23;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.ISS.IssRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            PropertyItem issModule = program[PropertyItemIds.ISS.IssPropertyItemIds.IssModule];
            bool enabled = issModule[PropertyItemIds.ISS.IssPropertyItemIds.Enabled].AsBool();
            decimal threshold_dBSPL = issModule[PropertyItemIds.ISS.IssPropertyItemIds.Threshold_dBSPL].GetDecimal();

            IEnumerable<int> recordData = null;
            if (enabled)
            {
                // The cast truncates toward zero, so a threshold of 72.9 is stored as 72.
                recordData = new[] { (int)threshold_dBSPL };
            }

            return new FittingTableItem(WolverineIssRecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            PropertyItem issModule = program[PropertyItemIds.ISS.IssPropertyItemIds.IssModule];
            // If several records share ID 23, only the first is used.
            FittingTableItem fittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == WolverineIssRecordId);
            bool fittingTableItemExists = fittingTableItem != null;

            if (fittingTableItemExists)
            {
                // First() throws if the record exists but carries no data words.
                int threshold_dBSPL = fittingTableItem.RecordData.First();
                issModule[PropertyItemIds.ISS.IssPropertyItemIds.Threshold_dBSPL].SetDecimal(threshold_dBSPL);
            }

            // Enabled follows only the record's presence. When the record is absent, the stored
            // threshold keeps its previous value and only Enabled becomes false.
            issModule[PropertyItemIds.ISS.IssPropertyItemIds.Enabled].SetBool(fittingTableItemExists);
        }
    }
}
