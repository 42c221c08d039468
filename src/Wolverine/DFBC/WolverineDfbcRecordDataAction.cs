/*
 * Moves the DFBC enabled flag and mode between a program's property group and one fitting-table
 * record, whose id is passed in per firmware version. The mode is stored as a single word,
 * converted in both directions by WolverineDfbcSubmitCommand.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine.DFBC
{
    class WolverineDfbcRecordDataAction : RecordDataAction
    {
        public WolverineDfbcRecordDataAction(int recordId)
        {
            RecordId = recordId;
        }

        public int RecordId
        {
            get;
            private set;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.DFBC.DfbcRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var dfbcInterpreter = new DfbcPropertiesInterpreter((PropertyGroup)program, null, CalibrationScheme.Scheme1);
            IEnumerable<int> recordData = null;
            // Record data encodes three states: null when disabled, an empty array when enabled
            // with no mode, and otherwise exactly one mode word.
            if (dfbcInterpreter.Enabled)
            {
                recordData = dfbcInterpreter.Mode == null ? 
                    new int[0] : 
                    new[] { (int)WolverineDfbcSubmitCommand.GetModeWordForMode(dfbcInterpreter.Mode) };
            }

            return new FittingTableItem(RecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var dfbcInterpreter = new DfbcPropertiesInterpreter((PropertyGroup)program, null, CalibrationScheme.Scheme1);
            var fittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == RecordId);

            // A missing record or a record with null data loads as disabled; an empty list still
            // counts as enabled.
            dfbcInterpreter.Enabled = fittingTableItem != null && fittingTableItem.RecordData != null;
            // The mode is overwritten only when the record enables DFBC and the program already
            // has a non-null mode, so a program without a mode keeps none.
            if (dfbcInterpreter.Enabled && dfbcInterpreter.Mode != null)
            {
                dfbcInterpreter.Mode = WolverineDfbcSubmitCommand.GetModeForModeWord(fittingTableItem.RecordData.First());
            }
        }
    }
}
