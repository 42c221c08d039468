/*
 * Maps the ISS settings of a program to and from fitting table record 29. Whether the record is
 * present stands for the enable state, and its first data word holds the threshold in dB SPL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Ezairo.ISS
{
    class EzairoIssRecordDataAction : RecordDataAction
    {
        private const int EzairoIssRecordId = 29;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.ISS.IssRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            IssPropertiesInterpreter issPropertiesInterpreter = new IssPropertiesInterpreter(program);

            IEnumerable<int> recordData = null;
            // A disabled module still yields an item for record 29, but with null data. The
            // enabled threshold is truncated to an int when stored.
            if (issPropertiesInterpreter.Enabled)
            {
                recordData = new[] { (int)issPropertiesInterpreter.Threshold_dBSPL };
            }

            return new FittingTableItem(EzairoIssRecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            // Only the first record with id 29 is used, and any duplicates are ignored. If no
            // record is found, ISS is turned off and the existing threshold is left as it is.
            var issRecord = fittingTableItems.FirstOrDefault(x => x.RecordId == EzairoIssRecordId);

            var issPropertyInterpreter = new IssPropertiesInterpreter(program);

            bool issEnabled = issRecord != null;

            if (issEnabled)
            {
                issPropertyInterpreter.Threshold_dBSPL = issRecord.RecordData.First();
            }

            issPropertyInterpreter.Enabled = issEnabled;
        }
    }
}
