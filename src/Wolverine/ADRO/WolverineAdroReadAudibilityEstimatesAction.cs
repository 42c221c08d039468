/*
 * Reads per-bin audibility estimates from the device's live display data and returns them in dB as
 * one numeric collection. One 20-bit word is read per FFT bin from 0x440D. Each word is scaled
 * back from its fixed-point form, corrected with the calibration's total output points, and
 * rounded to whole dB.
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
    class WolverineAdroReadAudibilityEstimatesAction : EulearAction
    {
        public WolverineAdroReadAudibilityEstimatesAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var responseWordCount = FftBins.NumberOfBins;
            var responseWords=
                new WolverineLiveDisplay20BitWordBlockReader(0x440D, responseWordCount).
                    GetLiveDisplayWords(eulearActionParams.ConnectionAgent);
            var output = new decimal[FftBins.NumberOfBins];
            var calInterpreter = new CalibrationInterpreterScheme1(
                eulearActionParams.GetCalibrationPropertyGroup(), output, FftBins);
            // Each word is divided by 4096 and multiplied by 3.01, then bin i's calibration Y is
            // subtracted and the result is rounded to 0 places; a word worth 8192 with Y = 2 gives
            // 6.02 - 2 = 4.02, reported as 4. TotalOutputCalPoints needs an entry for every word
            // read.
            var decimals =
                responseWords.Select(
                    (x, i) =>
                        CommonMath.StandardRound(FixedPointType.S19F0.FixedPointToDecimal(x) / 4096 * (decimal) 301 /
                                                 100 - calInterpreter.TotalOutputCalPoints[i].Y, 0));
            var numericCollectionPropertyItem =
                new NumericCollectionPropertyItem(CAS.CasReadAudibilityEstimatesActionIds.Out.AudibilityEstimates_dB);
            // The Select is lazy, so the conversions and calibration lookups actually run here,
            // while AddRange enumerates it.
            numericCollectionPropertyItem.Values.AddRange(decimals);
            return new PropertyItem[] { numericCollectionPropertyItem };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CAS.CasReadAudibilityEstimatesActionIds.Action);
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
