/*
 * Converts a program's ADRO module to and from one fitting-table record, choosing between two
 * record layouts. Both public methods first require the program to have an ADRO module, then pick
 * the V2 or V1 formatter and let it produce or consume the record data under id 1. Both directions
 * pick V2 when the module has min-gain or adaptive properties or the sample rate is not 16000 Hz.
 * Otherwise Get checks the module's target frequencies and Set checks the incoming record's
 * length.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    using System;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
    using TorreVik.Eulear.EulearApi.PropertyItems.RecordDataFormatters;
    using TorreVik.Eulear.Utilities;

    internal class WolverineAdroRecordDataAction : EulearApi.RecordDataAction
    {
        /// <summary>
        /// Record id under which ADRO data is written by Get and looked up by Set.
        /// </summary>
        private const int WolverineAdroRecordId = 1;

        private readonly VariableBitValuePackerFactory bitPackerFactory;

        public WolverineAdroRecordDataAction(FftBins fftBins, VariableBitValuePackerFactory bitPackerFactory)
        {
            FftBins = fftBins;
            this.bitPackerFactory = bitPackerFactory;
        }

        public FftBins FftBins { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CasRecordDataActionIds.Action);
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var adroModulePropertyItem = program[CasPropertyItemIds.AdroModule];
            // A missing module is detected by comparing with PropertyItem.Null and ends in an
            // ArgumentException before any formatter is built.
            if (adroModulePropertyItem == PropertyItem.Null)
            {
                throw new ArgumentException("Cannot get Adro RecordData. Program group does not contain Adro PropertyItems");
            }

            CasRecordDataFormatter recordDataFormatter;
            if (ShouldUseV2FormatForGet(adroModulePropertyItem))
            {
                recordDataFormatter = new CasRecordDataV2Formatter(adroModulePropertyItem, FftBins, 16, this.bitPackerFactory);
            }
            else
            {
                recordDataFormatter = new WolverineAdroRecordDataV1Formatter(adroModulePropertyItem);
            }

            var recordData = recordDataFormatter.GetRecordData();
            var fittingTableItem = new FittingTableItem(WolverineAdroRecordId, recordData);

            return fittingTableItem;
        }

        public override void SetFromFittingTable(System.Collections.Generic.IEnumerable<FittingTableItem> fittingTableItems, PropertyItem program)
        {
            var adroModulePropertyItem = program[CasPropertyItemIds.AdroModule];
            if (adroModulePropertyItem == PropertyItem.Null)
            {
                throw new ArgumentException("Cannot set Adro RecordData from FittingTable. Program group does not contain Adro PropertyItems");
            }

            // Only the first record with id 1 is used; later duplicates are ignored, and having
            // none throws.
            var adroFittingTableItem = fittingTableItems.FirstOrDefault(fti => fti.RecordId == WolverineAdroRecordId);
            if (adroFittingTableItem == null)
            {
                throw new ArgumentException("Cannot set Adro RecordData from FittingTable. FittingTable does not contain entry for Adro RecordData");
            }

            CasRecordDataFormatter recordDataFormatter;
            // Unlike Get, this choice looks at the incoming record's length rather than the
            // module's frequencies.
            if (ShouldUseV2FormatForSet(adroModulePropertyItem, adroFittingTableItem))
            {
                recordDataFormatter = new CasRecordDataV2Formatter(adroModulePropertyItem, FftBins, 16, this.bitPackerFactory);
            }
            else
            {
                recordDataFormatter = new WolverineAdroRecordDataV1Formatter(adroModulePropertyItem);
            }

            recordDataFormatter.SetFromRecordData(adroFittingTableItem.RecordData);
        }

        private bool ShouldUseV2FormatForGet(PropertyItem adroModule)
        {
            if (HasMinGainOrAdaptiveProperties(adroModule))
            {
                return true;
            }

            // Even with neither property present, a sample rate other than 16000 Hz, or any target
            // list that does not follow the standard audiological frequencies, forces V2. At 16000
            // Hz with matching targets, V1 is used.
            return FftBins.SampleRateHz != 16000.0M || !TargetFrequenciesMatchAudiologicalFrequencies(adroModule);
        }

        private bool ShouldUseV2FormatForSet(PropertyItem adroModule, FittingTableItem adroFittingTableItem)
        {
            if (HasMinGainOrAdaptiveProperties(adroModule))
            {
                return true;
            }

            // Here V1 is chosen only at 16000 Hz with a record of exactly 26 entries; 25 or 27
            // entries give V2.
            return FftBins.SampleRateHz != 16000.0M || adroFittingTableItem.RecordData.Count() != 26;
        }

        private static bool HasMinGainOrAdaptiveProperties(PropertyItem adroModule)
        {
            // Only presence is checked, so a child that exists but is disabled still forces V2.
            return adroModule.HasChildPropertyItem(CasPropertyItemIds.MinGainEnabled)
                || adroModule.HasChildPropertyItem(CasPropertyItemIds.AdaptiveEnabled);
        }

        private static bool TargetFrequenciesMatchAudiologicalFrequencies(PropertyItem adroModule)
        {
            var audibilityTargetFrequencies = StandardConstants.StandardAudiologicalFrequencies.ToArray();
            var audibilityTargets = adroModule[CasPropertyItemIds.AudibilityTargets_dBSPL].AsPoints().Value;
            var comfortTargets = adroModule[CasPropertyItemIds.ComfortTargets_dBSPL].AsPoints().Value;
            var maximumGains = adroModule[CasPropertyItemIds.MaximumGains_dB].AsPoints().Value;
            var maximumOutputLimits = adroModule[CasPropertyItemIds.MaximumOutputLimits_dBSPL].AsPoints().Value;

            // Each of the four point lists must have one point per standard frequency. A length
            // mismatch returns false at once, which also keeps the loop below from indexing past a
            // shorter list.
            var targetCount = audibilityTargetFrequencies.Length;
            if (audibilityTargets.Count != targetCount
                || comfortTargets.Count != targetCount
                || maximumGains.Count != targetCount
                || maximumOutputLimits.Count != targetCount)
            {
                return false;
            }

            var frequenciesMatch = true;
            for (var i = 0; i < targetCount; i++)
            {
                // The &= keeps checking every frequency without stopping early, and each X must
                // equal the standard frequency exactly, so a point at a nearby but different
                // frequency fails.
                frequenciesMatch &= audibilityTargetFrequencies[i] == audibilityTargets[i].X;
                frequenciesMatch &= audibilityTargetFrequencies[i] == comfortTargets[i].X;
                frequenciesMatch &= audibilityTargetFrequencies[i] == maximumGains[i].X;
                frequenciesMatch &= audibilityTargetFrequencies[i] == maximumOutputLimits[i].X;
            }

            return frequenciesMatch;
        }
    }
}
