using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    /// <summary>
    /// The <see cref="EulearAction"/> that records data for the EZAIRO WDRC Acclimatisation program.
    /// </summary>
    internal class EzairoWdrcAcclimatisationProgramRecordDataAction : RecordDataAction
    {
        private const int EzairoWdrcAcclimatisationRecordId = 38;

        private readonly VariableBitValuePackerFactory bitPackerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoWdrcAcclimatisationProgramRecordDataAction"/> class.
        /// </summary>
        /// <param name="numFftBins">
        /// The number of FFT bins.
        /// </param>
        /// <param name="maxNumWdrcChannels">
        /// The number of WDRC channels supported. This may not be the same as the number of WDRC channels for a device.
        /// </param>
        /// <param name="bitPackerFactory">
        /// The factory used to pack and unpack the record data.
        /// </param>
        public EzairoWdrcAcclimatisationProgramRecordDataAction(
            int numFftBins,
            int maxNumWdrcChannels,
            VariableBitValuePackerFactory bitPackerFactory)
        {
            this.NumFftBins = numFftBins;
            this.MaxNumWdrcChannels = maxNumWdrcChannels;
            this.bitPackerFactory = bitPackerFactory;
        }

        /// <summary>
        /// Obtains the number of FFT bins; this number must be supplied since there are multiple possible bin numbers.
        /// </summary>
        public int NumFftBins { get; private set; }

        /// <summary>Gets the number of WDRC compression channels.</summary>
        public int MaxNumWdrcChannels { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            var recordDataProperty = new PropertyGroup(
                WdrcAcclimatisationProgramRecordDataActionIds.Action);

            return recordDataProperty;
        }

        public override FittingTableItem GetFittingTableItem(PropertyItem program)
        {
            var wdrcAcclimatisationModule = program[
                WdrcAcclimatisationProgramPropertyItemIds.WdrcAcclimatisationModule];
            var wdrcAcclimatisationEnabled = wdrcAcclimatisationModule[
                WdrcAcclimatisationProgramPropertyItemIds.Enabled].AsBool();

            // A disabled module is stored with null record data. When the table is read back, a
            // missing record is what marks the module as disabled.
            IEnumerable<int> programRecordData = null;
            if (wdrcAcclimatisationEnabled)
            {
                programRecordData = GenerateRecordData(wdrcAcclimatisationModule);
            }

            return new FittingTableItem(EzairoWdrcAcclimatisationRecordId, programRecordData);
        }

        public override void SetFromFittingTable(
            IEnumerable<FittingTableItem> fittingTableItems,
            PropertyItem program)
        {
            var wdrcAcclimatisationModule = program[
                WdrcAcclimatisationProgramPropertyItemIds.WdrcAcclimatisationModule];

            // If the fitting table doesn't contain this module's record data, then this module
            // must not be in use; clear the module in UI and stop processing the record data.
            var fittingTableItem = fittingTableItems.FirstOrDefault(x => x.RecordId == EzairoWdrcAcclimatisationRecordId);
            // Enabled follows only whether the record is present. If it is missing, the other
            // properties keep their current values.
            var moduleInUse = fittingTableItem != null;
            if (moduleInUse)
            {
                SetPropertiesFromRecordData(wdrcAcclimatisationModule, fittingTableItem.RecordData);
            }

            wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.Enabled].SetBool(moduleInUse);
        }
        
        /// <summary>
        /// Generates record data from the WDRC Acclimatisation module's properties.
        /// </summary>
        /// <param name="wdrcAcclimatisationModule">
        /// The wdrc Acclimatisation Module.
        /// </param>
        /// <returns>The generated record data.</returns>
        private IEnumerable<int> GenerateRecordData(PropertyItem wdrcAcclimatisationModule)
        {
            var fixedModeEnabled = wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.FixedModeEnabled].AsBool();
            var fixedModePercentLevel = (int)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.FixedModePercentLevel].GetDecimal();
            var compressionRatioToAcclimatise = (int)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.CompressionRatioToAcclimatise].GetDecimal();

            var maxBinGainDeltas = (PropertyGroup)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.MaxBinGainDeltas_dB];
            var compressionRatioDeltas = (PropertyGroup)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.CompressionRatioDeltas];

            // The record layout is 1 bit for fixed mode, 7 bits for the percent level (0 to 127,
            // enough for 100), 5 bits for the knee point (0 to 31), 6 bits per bin gain delta and
            // 9 bits per channel ratio delta. SetPropertiesFromRecordData must read the fields in
            // the same order and widths.
            var bitPacker = this.bitPackerFactory.GetPacker(false);
            bitPacker.AddValue(fixedModeEnabled ? 1 : 0, 1);
            bitPacker.AddValue(fixedModePercentLevel, 7);
            bitPacker.AddValue(compressionRatioToAcclimatise, 5);

            for (var i = 0; i < this.NumFftBins; i++)
            {
                var maxBinGainDelta = (int)maxBinGainDeltas[i.ToString()].GetDecimal();

                // Six signed bits hold -32 to 31, which covers the validated range of -30 to 30
                // dB.
                bitPacker.AddValue(maxBinGainDelta, 6);
            }

            for (var i = 0; i < this.MaxNumWdrcChannels; i++)
            {
                // Ratio deltas are stored in tenths, e.g. -1.25 rounds to -13 (or -12, depending
                // on how StandardRound treats halves). Nine signed bits hold -256 to 255, which
                // covers the validated ±20.0 as ±200.
                var compressionRatioDelta = (int)CommonMath.StandardRound(10.0m * compressionRatioDeltas[i.ToString()].GetDecimal(), 0);

                bitPacker.AddValue(compressionRatioDelta, 9);
            }
            
            // Packs the bit stream into 16-bit words, the same width the unpacker reads with.
            var recordData = bitPacker.GetPackedData(16);

            return recordData;
        }

        /// <summary>
        /// This works in reverse to <see cref="GenerateRecordData"/>.
        /// </summary>
        /// <param name="wdrcAcclimatisationModule">
        /// The WDRC Acclimatisation Module Program Property Item to set the record data on.
        /// </param>
        /// <param name="recordData">
        /// The record data to be set to the module.
        /// </param>
        private void SetPropertiesFromRecordData(PropertyItem wdrcAcclimatisationModule, IEnumerable<int> recordData)
        {
            var bitUnpacker = this.bitPackerFactory.GetUnpacker(recordData, 16, false);

            // The first bit is the fixed mode flag written by GenerateRecordData, not the module's
            // enabled state.
            var enabled = bitUnpacker.RetrieveBitsAsValue(1) != 0;
            var fixedModePercentLevel = bitUnpacker.RetrieveBitsAsValue(7);
            var compressionRatioToAcclimatise = bitUnpacker.RetrieveBitsAsValue(5);

            var maxBinGainDeltasList = new List<int>();
            for (var i = 0; i < this.NumFftBins; i++)
            {
                var maxBinGainDeltaValue = bitUnpacker.RetrieveBitsAsSignedValue(6);

                maxBinGainDeltasList.Add(maxBinGainDeltaValue);
            }

            var compressionRatioDeltasList = new List<decimal>();
            for (int i = 0; i < this.MaxNumWdrcChannels; i++)
            {
                var compressionRatioDelta_x10_fixedPoint = bitUnpacker.RetrieveBitsAsSignedValue(9);
                // Undoes the scaling by ten, so a stored -13 comes back as -1.3 and any precision
                // finer than 0.1 is lost on the way through.
                var compressionRatioDelta = compressionRatioDelta_x10_fixedPoint / 10.0m;

                compressionRatioDeltasList.Add(compressionRatioDelta);
            }

            var enabledPropertyItem = wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.FixedModeEnabled];
            var fixedModePercentLevelPropertyItem = wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.FixedModePercentLevel];
            var adaptionTimePropertyItem = wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.CompressionRatioToAcclimatise];
            var maxBinGainDeltasPropertyItem = (PropertyGroup)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.MaxBinGainDeltas_dB];
            var compressionRatioDeltasPropertyItem = (PropertyGroup)wdrcAcclimatisationModule[WdrcAcclimatisationProgramPropertyItemIds.CompressionRatioDeltas];

            enabledPropertyItem.SetBool(enabled);
            fixedModePercentLevelPropertyItem.SetDecimal(fixedModePercentLevel);
            adaptionTimePropertyItem.SetDecimal(compressionRatioToAcclimatise);

            for (var i = 0; i < this.NumFftBins; i++)
            {
                maxBinGainDeltasPropertyItem[i.ToString()].SetDecimal(maxBinGainDeltasList[i]);
            }

            for (var i = 0; i < this.MaxNumWdrcChannels; i++)
            {
                compressionRatioDeltasPropertyItem[i.ToString()].SetDecimal(compressionRatioDeltasList[i]);
            }
        }
    }
}
