/*
 * Reads one block of live-display words, one per FFT bin, and returns them as calibrated gains in
 * dB for a chosen program, in a single numeric collection. DoAction takes the program index from
 * the parameter that CreateActionDefinition declares and looks that program up on the device. It
 * then builds a calibration interpreter from the device calibration and the program's gain
 * adjusts, and converts the words bin by bin.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
    using PropertyItemFactories = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
    using TorreVik.Eulear.Utilities;

    internal class WolverineAdroReadGainsAction : EulearAction
    {
        public WolverineAdroReadGainsAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override System.Collections.Generic.IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // One word is requested per bin, so word i lines up with calibration bin i in the
            // conversion below.
            var wolverine20BitWordReader = new WolverineLiveDisplay20BitWordBlockReader(17933L, FftBins.NumberOfBins);
            var words = wolverine20BitWordReader.GetLiveDisplayWords(eulearActionParams.ConnectionAgent);

            // The index arrives as a decimal and the cast truncates toward zero, so 2.9 becomes 2.
            // It is then turned into text because the Programs group is indexed by that string.
            var programIndex = (int)eulearActionParams.PropertyToActOn[CasReadGainsActionIds.ProgramIndexToGetInputModeDataFrom].GetDecimal();

            var programPropertyItem = eulearActionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.Programs][programIndex.ToString()];

            // Gain adjusts are read with the selected program as the property acted on, not this
            // action's own parameter group.
            var gainAdjusts = eulearActionParams.CopyWithNewPropertyToActOn(programPropertyItem).GetGainAdjusts();
            var calInterpreter = new CalibrationInterpreterScheme1(eulearActionParams.GetCalibrationPropertyGroup(), gainAdjusts, FftBins);
            // Each word is divided by 4096 and scaled by 6.02 dB, then the bin's total gain
            // calibration and the program's gain adjust are subtracted; e.g. a word of 8192 gives 2 × 6.02 = 12.04 dB before
            // calibration. The calibration points are indexed by bin, so the word count must not
            // exceed them.
            var outputValues = words.Select((x, i) => (((decimal)FixedPointType.S19F0.FixedPointToDecimal(x) / 4096) * 6.02M) - calInterpreter.TotalGainCalPoints[i].Y - calInterpreter.GainAdjustPoints[i].Y).Select(y => y.StandardRound());

            // The query above is lazy, so the calibration lookups and rounding run when AddRange
            // enumerates it; an out-of-range bin index would throw there.
            var gainsDoublePropertyItem = new NumericCollectionPropertyItem(CasReadGainsActionIds.Out.Gains_dB);
            gainsDoublePropertyItem.Values.AddRange(outputValues);
            
            return new PropertyItem[]
            {
                gainsDoublePropertyItem
            };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // Declares the single numeric parameter that DoAction reads, with program 0 as its
            // default.
            var actionParams = new[]
                {
                    PropertyItemFactories.StandardPropertyItemFactories.CreateNumericItem(CasReadGainsActionIds.ProgramIndexToGetInputModeDataFrom, 0),
                };

            return new PropertyGroup(CasReadGainsActionIds.Action, actionParams);
        }

        public override System.Collections.Generic.IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
