/*
 * Reads one live-display word per FFT bin and returns each, scaled to dB, as a collection of gains
 * with no calibration or program gain adjust applied; the action takes no parameters.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
    using TorreVik.Eulear.Utilities;

    internal class WolverineAdroReadMolGainsAction : EulearAction
    {
        public WolverineAdroReadMolGainsAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override System.Collections.Generic.IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var wolverine20BitWordReader = new WolverineLiveDisplay20BitWordBlockReader(16397L, FftBins.NumberOfBins);
            var words = wolverine20BitWordReader.GetLiveDisplayWords(eulearActionParams.ConnectionAgent);
            // Each word is divided by 4096, scaled by 6.02 and rounded. For example, a word of
            // 12288 gives 3 × 6.02 = 18.06 and a word of 2048 gives 3.01. Unlike the calibrated
            // gain read, nothing is subtracted here.
            var outputValues = words.Select(x => (((decimal)FixedPointType.S19F0.FixedPointToDecimal(x) / 4096) * 6.02M).StandardRound());

            var molGainsDoublePropertyItem = new NumericCollectionPropertyItem(CasReadMolGainsActionIds.Out.MolGains_dB);
            molGainsDoublePropertyItem.Values.AddRange(outputValues);

            return new PropertyItem[]
            {
                molGainsDoublePropertyItem
            };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(CasReadMolGainsActionIds.Action);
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
