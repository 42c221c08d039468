/*
 * Reads two consecutive per-bin blocks of live-display words in one request and reports, for each
 * FFT bin, a calibrated input level minus a calibrated gain in dB for a chosen program. DoAction
 * resolves the program from the parameter declared by CreateActionDefinition and builds a
 * calibration interpreter from the device calibration and that program's gain adjusts. It then
 * splits the words at NumberOfBins into an input half and a gain half, converts each half and
 * combines them bin by bin.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
    using PropertyItemFactories = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
    using TorreVik.Eulear.Utilities;

    internal class WolverineAdroReadInstantaneousInputLevelsAction : EulearAction
    {
        public WolverineAdroReadInstantaneousInputLevelsAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override System.Collections.Generic.IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Twice the bin count is read: the first NumberOfBins words are input magnitudes and
            // the rest are gains, which is the layout the Take and Skip below rely on.
            var wolverine20BitWordReader = new WolverineLiveDisplay20BitWordBlockReader(18957L, 2 * FftBins.NumberOfBins);
            var words = wolverine20BitWordReader.GetLiveDisplayWords(eulearActionParams.ConnectionAgent);

            var programIndex = (int)eulearActionParams.PropertyToActOn[CasReadInstantaneousInputLevelsActionIds.ProgramIndexToGetInputModeDataFrom].GetDecimal();

            var programPropertyItem = eulearActionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.Programs][programIndex.ToString()];

            var gainAdjusts = eulearActionParams.CopyWithNewPropertyToActOn(programPropertyItem).GetGainAdjusts();
            var calInterpreter = new CalibrationInterpreterScheme1(eulearActionParams.GetCalibrationPropertyGroup(), gainAdjusts, FftBins);
            // Input words use a 3.01 scale and only the output calibration; for example, a word of
            // 8192 gives 2 × 3.01 = 6.02 before calibration.
            var inputMagnitudes = words.Take(FftBins.NumberOfBins).Select((x, i) => (((decimal)FixedPointType.S19F0.FixedPointToDecimal(x) / 4096) * 3.01M) - calInterpreter.TotalOutputCalPoints[i].Y).Select(y => y.StandardRound());
            // Gain words use the 6.02 scale and both gain calibrations. Select's index restarts at
            // 0 after Skip, so the first gain word uses calibration bin 0.
            var gainMagnitudes = words.Skip(FftBins.NumberOfBins).Select((x, i) => (((decimal)FixedPointType.S19F0.FixedPointToDecimal(x) / 4096) * 6.02M) - calInterpreter.TotalGainCalPoints[i].Y - calInterpreter.GainAdjustPoints[i].Y).Select(y => y.StandardRound());
            // Each series is rounded before this subtraction, so the result is the difference of
            // rounded values, for example 6.02 − 4.00 = 2.02.
            var combinedValues = inputMagnitudes.EulearZip(gainMagnitudes, (mag, gain) => mag - gain);

            var levelsDoublePropertyItem = new NumericCollectionPropertyItem(CasReadInstantaneousInputLevelsActionIds.Out.InstantaneousInputLevels_dB);
            levelsDoublePropertyItem.Values.AddRange(combinedValues);

            return new PropertyItem[] { levelsDoublePropertyItem };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var actionParams = new[]
                {
                    PropertyItemFactories.StandardPropertyItemFactories.CreateNumericItem(CasReadInstantaneousInputLevelsActionIds.ProgramIndexToGetInputModeDataFrom, 0),
                };

            return new PropertyGroup(CasReadInstantaneousInputLevelsActionIds.Action, actionParams);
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
