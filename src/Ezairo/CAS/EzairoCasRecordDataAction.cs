/*
 * Converts a program's CAS property group to and from its fitting-table record. Both directions
 * look up the CAS module item by the expected identifier and throw ArgumentException when the
 * program lacks it. Both delegate the bit layout to CasRecordDataV2Formatter, built with the same
 * bins, the value 24 and the packer factory, so writing and later restoring a record use one
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.Ezairo;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.EulearApi.PropertyItems.RecordDataFormatters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    internal class EzairoCasRecordDataAction : RecordDataAction
    {
        private readonly string expectedCasModuleIdentifier;
        private readonly VariableBitValuePackerFactory bitPackerFactory;
        /// <summary>
        /// The fitting-table record ID this action writes and later searches for when restoring.
        /// </summary>
        private readonly int recordId;

        public EzairoCasRecordDataAction(int recordId, string expectedCasModuleIdentifier, FftBins fftBins, VariableBitValuePackerFactory bitPackerFactory)
        {
            this.expectedCasModuleIdentifier = expectedCasModuleIdentifier;
            this.FftBins = fftBins;
            this.bitPackerFactory = bitPackerFactory;
            this.recordId = recordId;
        }

        private FftBins FftBins { get; set; }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CasRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var casModuleItem = program[this.expectedCasModuleIdentifier];

            if (casModuleItem == PropertyItem.Null)
            {
                throw new ArgumentException("Cannot get CAS RecordData. Program group does not contain CAS PropertyItems");
            }

            var formatter = new CasRecordDataV2Formatter(casModuleItem, this.FftBins, 24, this.bitPackerFactory);
            
            // The record is tagged with this action's record ID, which SetFromFittingTable matches
            // on.
            return new FittingTableItem(this.recordId, formatter.GetRecordData());
        }

        public override void SetFromFittingTable(IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var casModuleItem = program[this.expectedCasModuleIdentifier];

            if (casModuleItem == PropertyItem.Null)
            {
                throw new ArgumentException("Cannot set CAS RecordData from FittingTable. Program group does not contain CAS PropertyItems");
            }

            // Only the first entry with a matching record ID is used, so later duplicates are
            // ignored; a missing entry throws below.
            FittingTableItem fittingTableItem = fittingTableItems.FirstOrDefault(fti => fti.RecordId == this.recordId);

            if (fittingTableItem == null)
            {
                throw new ArgumentException("Cannot set CAS RecordData from FittingTable. FittingTable does not contain entry for CAS RecordData");
            }

            var formatter = new CasRecordDataV2Formatter(casModuleItem, this.FftBins, 24, this.bitPackerFactory);

            // The formatter is bound to the program's CAS module item, so the decoded record is
            // applied there and nothing is returned.
            formatter.SetFromRecordData(fittingTableItem.RecordData);
        }
    }
}
