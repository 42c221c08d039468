/*
 * Converts a program's DFBC settings to and from a fitting-table record, a list of ints headed by
 * a mode word from EzairoDfbcSubmitCommand's table and followed by the fast and slow speed
 * exponents when the program has them. Both directions read the program through a
 * DfbcPropertiesInterpreter built with no calibration group under Scheme1, and the record id given
 * by the module definition selects which record is written and read.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.DFBC
{
    using System.Collections.Generic;
    using System.Linq;

    using Utilities;

    using EulearActionIds = PropertyItems.PropertyItemIds.DFBC.DfbcRecordDataActionIds;
    using PropertyItemIds = PropertyItems.PropertyItemIds.DFBC.DfbcPropertyItemIds;
    using PropertyInterpreters = PropertyItems.PropertyInterpreters;
    using PropertyItems = PropertyItems;

    internal class EzairoDfbcRecordDataAction : RecordDataAction
    {
        public EzairoDfbcRecordDataAction(int recordId)
        {
            RecordId = recordId;
        }

        public int RecordId { get; private set; }

        #region RecordDataAction overrides
        public override PropertyItems.PropertyGroup CreateActionDefinition()
        {
            return new PropertyItems.PropertyGroup(EulearActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItems.PropertyItem program)
        {
            var dfbcInterpreter = new PropertyInterpreters.DfbcPropertiesInterpreter((PropertyItems.PropertyGroup)program, null, CalibrationScheme.Scheme1);

            List<int> recordData = null;

            // A disabled program gives a record with null data, which SetFromFittingTable reads
            // back as disabled.
            if (dfbcInterpreter.Enabled)
            {
                if (dfbcInterpreter.Mode != null)
                {
                    recordData = new List<int> { (int)EzairoDfbcSubmitCommand.GetModeWordForMode((PropertyItems.Choices.DfbcModeChoice)dfbcInterpreter.Mode) };                }
                else
                {
                    // With no mode selected, 0 is written as the mode word; 0 is not in the
                    // mode-word table, so reading it back gives a null mode.
                    recordData = new List<int>() { 0 };
                }

                // Exponents are truncated to int; with the defaults 8 and 12, an enabled fast
                // strong program gives the record [0x0F, 8, 12].
                if (dfbcInterpreter.GetFastAndSlowSpeedExponents() != null)
                {
                    recordData.Add((int)dfbcInterpreter.GetFastAndSlowSpeedExponents().Item1);
                    recordData.Add((int)dfbcInterpreter.GetFastAndSlowSpeedExponents().Item2);
                }
            }

            return new FittingTableItem(RecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItems.PropertyItem program)
        {
            var dfbcInterpreter = new PropertyInterpreters.DfbcPropertiesInterpreter((PropertyItems.PropertyGroup)program, null, CalibrationScheme.Scheme1);
            // Only the first item with this record id counts; a missing item, or one with null
            // data, disables DFBC.
            var dfbcFittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == RecordId);

            dfbcInterpreter.Enabled = dfbcFittingTableItem != null && dfbcFittingTableItem.RecordData != null;

            // Mode and exponents are restored only when the program already has a mode. Words are
            // read by position, mode first, then fast at index 1 and slow at index 2, and
            // exponents need at least three words.
            if (dfbcInterpreter.Enabled && dfbcInterpreter.Mode != null)
            {
                dfbcInterpreter.Mode = EzairoDfbcSubmitCommand.GetModeForModeWord(dfbcFittingTableItem.RecordData.First());
                if (dfbcInterpreter.GetFastAndSlowSpeedExponents() != null
                    && dfbcFittingTableItem.RecordData.Count() >= 3)
                {
                    dfbcInterpreter.FastModeSpeedExponent = (decimal)dfbcFittingTableItem.RecordData.ElementAt(1);
                    dfbcInterpreter.SlowModeSpeedExponent = (decimal)dfbcFittingTableItem.RecordData.ElementAt(2);
                }
            }
        }
        #endregion
    }
}
