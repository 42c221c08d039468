/*
 * Holds a gain curve, input calibration, output calibration and gain adjusts, all per FFT bin, and
 * combines them into unrounded DSP gain words on request. The public Create interpolates the three
 * point curves onto one FftBins grid built from the sample rate and bin count. The gain adjusts
 * are taken as already per bin and passed through unchanged. Word creation is delegated to
 * EzairoCasCommonMethods.CreateUnroundedDspGainWords.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
    internal class EzairoCasSubmitGainCommand : EzairoCasSubmitUnroundedCommand
    {
        
        private EzairoCasSubmitGainCommand(int commandId, IEnumerable<decimal> gainInFftBins_dB,
            IEnumerable<decimal> inputCalInFftBins_dB, IEnumerable<decimal> outputCalInFftBins_dB,
            IEnumerable<decimal> gainAdjustsInFftBins_dB)
        {
            CommandId = commandId;
            // Each input is copied to a list at construction, so creating the words later does not
            // re-run the caller's queries.
            GainInFftBins_dB = gainInFftBins_dB.ToList();
            InputCalInFftBins_dB = inputCalInFftBins_dB.ToList();
            OutputCalInFftBins_dB = outputCalInFftBins_dB.ToList();
            GainAdjustsInFftBins_dB = gainAdjustsInFftBins_dB.ToList();
        }

        private int CommandId { get; set; }
        private IList<decimal> GainInFftBins_dB { get; set; }
        private IList<decimal> InputCalInFftBins_dB { get; set; }
        private IList<decimal> OutputCalInFftBins_dB { get; set; }
        private IList<decimal> GainAdjustsInFftBins_dB { get; set; }

        public static EzairoCasSubmitUnroundedCommand Create(int commandId, decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> maxGainPoints_dB, IEnumerable<Point2D> inputCalPoints_dB,
            IEnumerable<Point2D> outputCalPoints_dB, IEnumerable<decimal> gainAdjustsInFftBins_dB)
        {
            var fftBins = new FftBins(sampleRateHz, numberOfFftBins);
            // All three curves are interpolated on the same grid, so their lists line up bin for
            // bin.
            return Create(commandId, fftBins.InterpolateToBins(maxGainPoints_dB),
                fftBins.InterpolateToBins(inputCalPoints_dB), fftBins.InterpolateToBins(outputCalPoints_dB),
                gainAdjustsInFftBins_dB);
        }

        private static EzairoCasSubmitUnroundedCommand Create(int commandId, IEnumerable<decimal> gainInFftBins_dB,
            IEnumerable<decimal> inputCalInFftBins_dB, IEnumerable<decimal> outputCalInFftBins_dB, IEnumerable<decimal> gainAdjustsInFftBins_dB)
        {
            return new EzairoCasSubmitGainCommand(commandId, gainInFftBins_dB, inputCalInFftBins_dB, outputCalInFftBins_dB, gainAdjustsInFftBins_dB);
        }

        public override int GetCommandId()
        {
            return CommandId;
        }

        public override IEnumerable<decimal> CreateUnroundedDspWords()
        {
            // The argument order here differs from the constructor's: gain adjusts come before the
            // two calibrations.
            return EzairoCasCommonMethods.CreateUnroundedDspGainWords(GainInFftBins_dB, GainAdjustsInFftBins_dB, InputCalInFftBins_dB,
                OutputCalInFftBins_dB).ToList();
        }
    }
}
