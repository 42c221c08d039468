/*
 * Converts a program's AFS module to and from its fitting-table record, which has record ID 12. On
 * write, a disabled module yields a record with null data. An enabled module packs suppression
 * time and mode into the first word, followed by the low and high frequencies. On read, the
 * presence of record 12 alone marks the module enabled, and its words are unpacked back into the
 * properties; if the record is absent, only Enabled is cleared. The packing and unpacking methods
 * are virtual so a subclass can append and read further words after the first three.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS;

namespace TorreVik.Eulear.EulearApi.Ezairo.AFS
{
    internal class EzairoAfs1RecordDataAction : RecordDataAction
    {
        /// <summary>
        /// Fitting-table record ID that both GetFittingTableItem and SetFromFittingTable match on.
        /// </summary>
        private const int AfsRecordId = 12;

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(
                AfsRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var afsModule = program[AfsPropertyItemIds.AfsModule];
            var enabled = afsModule[AfsPropertyItemIds.Enabled].AsBool();

            // Stays null when AFS is disabled, so the returned item carries the record ID but no
            // data.
            List<int> recordData = null;
            if (enabled)
            {
                recordData = new List<int>();
                AddToRecordData(recordData, afsModule);
            }

            return new FittingTableItem(AfsRecordId, recordData);
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var afsModule = program[AfsPropertyItemIds.AfsModule];
            var afsRecordDataItem = fittingTableItems.FirstOrDefault(x => x.RecordId == AfsRecordId);
            
            // The record's presence stands for enabled; when it is missing, the other AFS
            // properties keep their current values.
            var enabled = afsRecordDataItem != null;
            if (enabled)
            {
                SetFromRecordData(afsRecordDataItem.RecordData.ToList(), afsModule);
            }

            afsModule[AfsPropertyItemIds.Enabled].SetBool(enabled);
        }

        protected virtual void AddToRecordData(List<int> recordData, PropertyItem afsModule)
        {
            var low = (int)afsModule[AfsPropertyItemIds.LowFrequencyHz].GetDecimal();
            var high = (int)afsModule[AfsPropertyItemIds.HighFrequencyHz].GetDecimal();
            var suppression = (int)afsModule[AfsPropertyItemIds.SuppressionTime_s].GetDecimal();
            var mode = afsModule[AfsPropertyItemIds.Mode].AsChoice().Value.Equals(AfsModeChoice.One) ? 1 : 2;

            // Suppression time goes in bits 0–7 and mode in bits 8–15, so only values 0–255 of
            // each survive. For example, suppression 5 and mode 2 give 5 | (2 << 8) = 517.
            var recordDataWord0 = (suppression & 0xFF) | ((mode & 0xFF) << 8);

            recordData.Add(recordDataWord0);
            recordData.Add(low & 0xFFFFFF);
            recordData.Add(high & 0xFFFFFF);
        }

        protected virtual void SetFromRecordData(List<int> recordData, PropertyItem afsModule)
        {
            // Reverses the packing of word 0: 517 & 0xFF gives 5, and (517 & 0xFF00) >> 8 gives 2.
            // The list needs at least three entries, or the indexing throws.
            var suppressionTime = recordData[0] & 0xFF;
            var mode = (recordData[0] & 0xFF00) >> 8;
            var low = recordData[1];
            var high = recordData[2];

            var lowPropertyItem = afsModule[AfsPropertyItemIds.LowFrequencyHz];
            var highPropertyItem = afsModule[AfsPropertyItemIds.HighFrequencyHz];
            var suppressionPropertyItem = afsModule[AfsPropertyItemIds.SuppressionTime_s];
            var modePropertyItem = afsModule[AfsPropertyItemIds.Mode].AsChoice();

            lowPropertyItem.SetDecimal(low);
            highPropertyItem.SetDecimal(high);
            suppressionPropertyItem.SetDecimal(suppressionTime);
            // Only 2 maps to Two; any other decoded mode, including 0, falls back to One.
            modePropertyItem.SetByChoice(mode == 2 ? AfsModeChoice.Two : AfsModeChoice.One);
        }
    }
}
