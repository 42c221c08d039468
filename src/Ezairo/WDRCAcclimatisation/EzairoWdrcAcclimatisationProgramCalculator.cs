using System;
using System.Collections.Generic;
using System.Linq;

using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    /// <summary>
    /// Performs calculations relating to the Ezairo WDRC Acclimatisation Module Program.
    /// </summary>
    internal class EzairoWdrcAcclimatisationProgramCalculator
    {
        public EzairoWdrcAcclimatisationProgramCalculator(
            bool wdrcAcclimatisationEnabled,
            bool fixedModeEnabled,
            int fixedModePercentLevel,
            int compressionRatioToAcclimatise,
            List<int> maxBinGainDeltas,
            List<decimal> compressionRatioDeltas,
            List<decimal> wdrcCompressionRatiosToAcclimatise)
        {
            WdrcAcclimatisationEnabled = wdrcAcclimatisationEnabled;
            FixedModeEnabled = fixedModeEnabled;
            FixedModePercentLevel = fixedModePercentLevel;
            CompressionRatioToAcclimatise = compressionRatioToAcclimatise;
            MaxBinGainDeltas = maxBinGainDeltas;
            CompressionRatioDeltas = compressionRatioDeltas;
            WdrcCompressionRatiosToAcclimatise = wdrcCompressionRatiosToAcclimatise;
        }

        #region Constructor Parameters

        private bool WdrcAcclimatisationEnabled { get; set; }

        private bool FixedModeEnabled { get; set; }

        private int FixedModePercentLevel { get; set; }

        private int CompressionRatioToAcclimatise { get; set; }
        
        private List<int> MaxBinGainDeltas { get; set; }

        private List<decimal> CompressionRatioDeltas { get; set; }

        private List<decimal> WdrcCompressionRatiosToAcclimatise { get; set; }
        #endregion

        /// <summary>
        /// Throws InvalidOperationException at the first value out of range. The gains passed in
        /// are paired with the deltas by position.
        /// </summary>
        public void Validate(List<int> wdrcMaxBinGains)
        {
            // Validate the FixedModePercentLevel.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "WDRC Acclimatisation FixedModePercentLevel",
                string.Empty,
                FixedModePercentLevel,
                0.0m,
                100.0m);

            // Validate the MaxBinGainDeltas.
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(
                MaxBinGainDeltas,
                -30,
                30,
                "dB",
                "WDRC Acclimatisation MaxBinGainDeltas");

            // Validate the CompressionRatioDeltas.
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(
                CompressionRatioDeltas,
                -20.0m,
                20.0m,
                string.Empty,
                "WDRC Acclimatisation CompressionRatioDeltas");

            // Validate the Acclimatisation MaxBinGains (i.e. WDRC MaxBinGains plus the delta values).
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(
                MaxBinGainDeltas.EulearZip(wdrcMaxBinGains, (x, y) => x + y),
                -27,
                100,
                "dB",
                "WDRC Acclimatised MaxBinGain");

            // Validate the Compression Ratios after acclimatisation (IE WDRC Compression Ratio plus delta).
            var adjustedCompressionRatios =
                CompressionRatioDeltas.EulearZip(WdrcCompressionRatiosToAcclimatise, (x, y) => x + y);
            decimal minimumCompressionRatio = 1.00m;
            decimal maximumCompressionRatio = 20.0m;

            // The compression ratio selected as 0 is checked against 0.20 to 1.00 instead of 1.00
            // to 20.0.
            if (CompressionRatioToAcclimatise == 0)
            {
                // Compression Ratio 0 uses its own, narrower limits.
                minimumCompressionRatio = 0.20m;
                maximumCompressionRatio = 1.00m;
            }

            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(
                adjustedCompressionRatios,
                minimumCompressionRatio,
                maximumCompressionRatio,
                string.Empty,
                "WDRC Acclimatised CompressionRatio");
        }
        public static void ValidateCompressionRatioToAcclimatise(int compressionRatioToAcclimatise, int maxNumWdrcKneePoints)
        {
            // The upper bound is the knee point count itself, so this accepts values from 0 up to
            // and including maxNumWdrcKneePoints.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("WDRC Acclimatisation CompressionRatioToAcclimatise", string.Empty, compressionRatioToAcclimatise, 0.0m, maxNumWdrcKneePoints);
        }
        /// <summary>
        /// Gets the list of <see cref="CommandData"/> to send. Most of the time, this will just be a single command
        /// as usual, but for EZAIRO WDRC Acclimatisation we need to send multiple commands.
        /// </summary>
        /// <returns>The list of <see cref="CommandData"/> to send.</returns>
        public IEnumerable<CommandData> GetSubmitCommandData()
        {
            // All three commands are returned in this fixed order: the config, then the gain
            // deltas, then the ratio deltas.
            return new[]
                {
                    GetConfigCommandData(),
                    GetMaxBinGainDeltasCommandData(),
                    GetCompressionRatioDeltasCommandData()
                };
        }

        #region Helper Methods

        private CommandData GetConfigCommandData()
        {
            // The fixed mode percent level is between 0% and 100%, but in the Firmware
            // it's unsigned fixed-point with the max of 1.0. Convert the % level to the fixed point value.
            var fixedModePercentLevel =
                (long)
                    CommonMath.ClipToLimits(
                        CommonMath.StandardRound((decimal)FixedModePercentLevel / 100.0m * 8388607m, 0),
                        0,
                        8388607m);

            var commonDatagram = new long[] {
                                                WdrcAcclimatisationEnabled ? 1 : 0, // WDRC_ACCLIMATISATION_ENABLED
                                                FixedModeEnabled ? 1 : 0, // FIXED_MODE_ENABLED
                                                fixedModePercentLevel, // FIXED_MODE_PERCENT_LEVEL
                                                CompressionRatioToAcclimatise // COMPRESSION_RATIO_TO_ACCLIMATISE
                                            };

            var commandData = new CommandData(0x008022A2, commonDatagram);

            return commandData;
        }
        private CommandData GetMaxBinGainDeltasCommandData()
        {
            // Convert the MaxBinGain delta values (dB) to S23F0.
            var maxBinGainConversionRatio = 6.02m;
            // Converts dB to the device's scale of 65536 per 6.02 dB, roughly one factor of two in
            // amplitude, e.g. a delta of 6 dB gives about 65316.
            var maxBinGainDeltas_S23F0 = MaxBinGainDeltas.Select(x => FixedPointType.S23F0.DecimalToFixedPointClipped(x / maxBinGainConversionRatio * 65536m));

            var commandData = new CommandData(0x008032A2, maxBinGainDeltas_S23F0);

            return commandData;
        }
        private CommandData GetCompressionRatioDeltasCommandData()
        {
            var compressionRatios_S23F0 = new List<long>();

            // Walks the deltas by index, so the list of ratios must be at least as long as the
            // list of deltas or this throws.
            for (var i = 0; i < CompressionRatioDeltas.Count; i++)
            {
                var wdrcCompressionRatio = WdrcCompressionRatiosToAcclimatise[i];
                var compressionRatioDelta = CompressionRatioDeltas[i];

                var acclimatisedCompressionRatio = wdrcCompressionRatio + compressionRatioDelta;
                // On the device, WDRC Compression Ratio fits in an S23F23 format with a max of 20.0 (!).
                var expectedDeviceValue = 0.25m * ((acclimatisedCompressionRatio - wdrcCompressionRatio)
                                                   / (acclimatisedCompressionRatio * wdrcCompressionRatio))
                                          * 8388608m; // S23F23

                compressionRatios_S23F0.Add(FixedPointType.S23F0.DecimalToFixedPointClipped(expectedDeviceValue));
            }

            var commandData = new CommandData(0x008042A2, compressionRatios_S23F0);

            return commandData;
        }

        #endregion
    }
}
