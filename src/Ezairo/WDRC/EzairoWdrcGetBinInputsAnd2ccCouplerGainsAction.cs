/*
 * Reads per-bin live data for one program from the device and turns it into two rounded lists: bin
 * input levels in dBSPL and bin 2cc coupler gains in dB. DoAction reads 2 × NumFftBins raw values
 * in one call. It uses the first NumFftBins for input levels and the second NumFftBins for gains,
 * combining them with front-input calibration, coupler calibration, gain adjusts and an FFT
 * windowing gain. CreateActionDefinition declares the ProgramIndexToUse input that DoAction reads
 * to pick the program.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRC;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    /// <summary>
    /// Gets the current bin inputs and 2cc coupler gains.
    /// </summary>
    /// <seealso cref="TorreVik.Eulear.EulearApi.EulearAction" />
    /// <remarks>
    /// Reads from additional parameter 8462514
    /// </remarks>
    internal class EzairoWdrcGetBinInputsAnd2ccCouplerGainsAction : EulearAction
    {
        #region Constructors
        /// <summary>
        /// NumFftBins sets both the read length and how many entries of each calibration list are
        /// indexed, so those lists must hold at least this many values.
        /// </summary>
        public EzairoWdrcGetBinInputsAnd2ccCouplerGainsAction(int numFftBins, int maxNumPrograms)
        {
            this.NumFftBins = numFftBins;
            this.MaxNumPrograms = maxNumPrograms;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the number FFT bins.
        /// </summary>
        public int NumFftBins { get; private set; }

        public int MaxNumPrograms { get; private set; }
        #endregion

        #region Public Methods
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var eulearActionParamsForProgram = EzairoWdrcLiveDisplayUtilities.CloneEulearActionParamsForProgramToUse(eulearActionParams, WdrcGetBinInputsAnd2ccCouplerGainsActionIds.ProgramIndexToUse, this.MaxNumPrograms);
            // One read covers both outputs: with NumFftBins = 8 it asks for 16 values, indices 0–7
            // feeding input levels and 8–15 feeding gains; ToList allows positional access.
            var rawData = EzairoWdrcLiveDisplayUtilities.ReadDecompressAndSignExtend(eulearActionParamsForProgram.ConnectionAgent, 8462514, this.NumFftBins * 2).ToList();
            // Only the Y of each calibration point is kept, so list position stands in for bin
            // index.
            var binInputCals = eulearActionParamsForProgram.Scheme2FrontInputCal(false).Select(p => p.Y).ToList();
            var couplerCals = eulearActionParamsForProgram.Scheme2OutputCal(false).Select(p => p.Y).ToList();
            var gainAdjusts = eulearActionParamsForProgram.GetGainAdjusts().ToList();
            var gainForFftWindowing = EzairoCommonMethods.GetFftGainFor(this.NumFftBins);

            var binInputLevels = new List<decimal>();
            // Example: rawData[i] = 1310720 gives 3.01 × 20 = 60.2, and with an input cal of 10, a
            // gain adjust of 2 and an FFT gain of 3 the level is 60.2 − 8 − 3 = 49.2, reported as
            // 49 after StandardRound(…, 0).
            for (var i = 0; i < this.NumFftBins; i++)
            {
                //(3.01 / 65536) * rawData - binCalVal - FFTGain + gainAdjust = Bin Input Level(dBSPL)
                binInputLevels.Add(CommonMath.StandardRound(((decimal)3.01 * (decimal)rawData[i] / (decimal)65536) - (binInputCals[i] - gainAdjusts[i]) - gainForFftWindowing, 0));
            }

            // n is the offset of the gain half of rawData, so bin i's gain comes from rawData[n +
            // i].
            var n = this.NumFftBins;
            var binGains = new List<decimal>();
            for (var i = 0; i < this.NumFftBins; i++)
            {
                //(6.02 / 65536) * rawData + (binCalVal - gainAdjust) + couplerCalVal + 72.24 = Bin Gain (dB)
                binGains.Add(CommonMath.StandardRound(((decimal)6.02 * (decimal)rawData[n + i] / (decimal)65536) + (binInputCals[i] - gainAdjusts[i]) + couplerCals[i] + EzairoConstants.PlatformSpecificOutputGain, 0));
            }

            // Output order is fixed: input levels first, then gains, each under its own output id.
            var pi_binInputLevels = new NumericCollectionPropertyItem(WdrcGetBinInputsAnd2ccCouplerGainsActionIds.Out.BinInputLevels_dBSPL);
            pi_binInputLevels.Values.AddRange(binInputLevels);

            var pi_binGains = new NumericCollectionPropertyItem(WdrcGetBinInputsAnd2ccCouplerGainsActionIds.Out.Bin2ccCouplerGains_dB);
            pi_binGains.Values.AddRange(binGains);

            return new PropertyItem[] { pi_binInputLevels, pi_binGains };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var pi_programToUse = new NumericPropertyItem(WdrcGetBinInputsAnd2ccCouplerGainsActionIds.ProgramIndexToUse) { Value = 0 };

            return new PropertyGroup(WdrcGetBinInputsAnd2ccCouplerGainsActionIds.Action, new PropertyItem[] { pi_programToUse });
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
        #endregion
    }
}
