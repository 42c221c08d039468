/*
 * Reads per-bin comfort estimates from the device's live display data and returns them in dB as
 * one numeric collection. One 20-bit word is read per FFT bin from 0x420D. Each word is scaled
 * back from fixed point, has the calibration's total output for that bin subtracted, and is
 * rounded to a whole number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;
using CAS = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    class WolverineAdroReadComfortEstimatesAction : EulearAction
    {
        public WolverineAdroReadComfortEstimatesAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var responseWordCount = FftBins.NumberOfBins;
            var responseWords=
                new WolverineLiveDisplay20BitWordBlockReader(0x420D, responseWordCount).
                    GetLiveDisplayWords(eulearActionParams.ConnectionAgent);
            var output = new decimal[FftBins.NumberOfBins];
            var calInterpreter = new CalibrationInterpreterScheme1(
                eulearActionParams.GetCalibrationPropertyGroup(), output, FftBins);
            // Word i becomes value / 4096 * 3.01 minus calibration point i's Y, rounded to 0
            // places; a word worth 4096 with Y = 1 gives 3.01 - 1 = 2.01, reported as 2. There
            // must be a calibration point for every bin index read.
            var decimals =
                responseWords.Select(
                    (x, i) =>
                        CommonMath.StandardRound(FixedPointType.S19F0.FixedPointToDecimal(x) / 4096 * (decimal) 301 /
                                                 100 - calInterpreter.TotalOutputCalPoints[i].Y, 0));
            var numericCollectionPropertyItem =
                new NumericCollectionPropertyItem(CAS.CasReadComfortEstimatesActionIds.Out.ComfortEstimates_dB);
            // The Select is only enumerated here, so any conversion or calibration-index error is
            // thrown from AddRange.
            numericCollectionPropertyItem.Values.AddRange(decimals);
            return new PropertyItem[] { numericCollectionPropertyItem };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CAS.CasReadComfortEstimatesActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
