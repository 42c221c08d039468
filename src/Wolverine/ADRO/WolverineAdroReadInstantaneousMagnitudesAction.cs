/*
 * Reads one live-display word per FFT bin and reports each as an instantaneous magnitude in dB,
 * corrected by the device's output calibration. No program is involved, so the action definition
 * declares no parameters and the calibration interpreter receives a gain-adjust array of zeros.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
    using TorreVik.Eulear.Utilities;

    internal class WolverineAdroReadInstantaneousMagnitudesAction : EulearAction
    {
        public WolverineAdroReadInstantaneousMagnitudesAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override System.Collections.Generic.IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var wolverine20BitWordReader = new WolverineLiveDisplay20BitWordBlockReader(18445L, FftBins.NumberOfBins);
            var words = wolverine20BitWordReader.GetLiveDisplayWords(eulearActionParams.ConnectionAgent);

            // A new decimal array holds one zero per bin, since no program is selected to supply
            // gain adjusts.
            var gainAdjusts = new decimal[FftBins.NumberOfBins];
            var calInterpreter = new CalibrationInterpreterScheme1(eulearActionParams.GetCalibrationPropertyGroup(), gainAdjusts, FftBins);
            // Each word is divided by 4096, scaled by 3.01, reduced by that bin's output
            // calibration and then rounded. For example, a word of 12288 gives 3 × 3.01 = 9.03
            // before calibration, and word i uses calibration bin i.
            var inputMagnitudes = words.Select((x, i) => (((decimal)FixedPointType.S19F0.FixedPointToDecimal(x) / 4096) * 3.01M) - calInterpreter.TotalOutputCalPoints[i].Y).Select(y => y.StandardRound());

            var magnitudesDoublePropertyItem = new NumericCollectionPropertyItem(CasReadInstantaneousMagnitudesActionIds.Out.InstantaneousMagnitudes_dB);
            magnitudesDoublePropertyItem.Values.AddRange(inputMagnitudes);

            return new PropertyItem[]
            {
                magnitudesDoublePropertyItem
            };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CasReadInstantaneousMagnitudesActionIds.Action);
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
