/*
 * Builds an unrounded command that carries a per-bin list of dB deltas and converts them to DSP
 * words using a log-base-2 conversion factor. Callers pass either deltas already laid out per bin,
 * or frequency points that are interpolated onto the FFT bin grid for a given sample rate and bin
 * count. Gain deltas use a factor of 6.02 and output magnitude deltas use 3.01. The deltas are
 * validated in the constructor, so an invalid list fails at creation.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
    internal class EzairoCasSubmitDeltasCommand : EzairoCasSubmitUnroundedCommand
    {
        private EzairoCasSubmitDeltasCommand(string errorMessagePrefix, int commandId, decimal logBase2ConversionFactor,
            IEnumerable<decimal> deltasInFftBins_dB)
        {
            ErrorMessagePrefix = errorMessagePrefix;
            CommandId = commandId;
            LogBase2ConversionFactor = logBase2ConversionFactor;
            // Copied into a list before validation, so the check and the later word creation see
            // the same values even if the source is a lazy query.
            DeltasInFftBins_dB = deltasInFftBins_dB.ToList();
            ThrowIfParametersInvalid();
        }

        private string ErrorMessagePrefix { get; set; }
        private int CommandId { get; set; }
        private decimal LogBase2ConversionFactor { get; set; }
        private IList<decimal> DeltasInFftBins_dB { get; set; }

        public static EzairoCasSubmitUnroundedCommand CreateForGain(string errorMessagePrefix, int commandId,
            IEnumerable<decimal> deltasInFftBins_dB)
        {
            // 6.02 is 20·log10(2), the dB value of doubling an amplitude ratio.
            return Create(errorMessagePrefix, commandId, 6.02m, deltasInFftBins_dB);
        }

        private static EzairoCasSubmitUnroundedCommand Create(string errorMessagePrefix, int commandId, decimal logBase2ConversionFactor,
            IEnumerable<decimal> deltasInFftBins_dB)
        {
            return new EzairoCasSubmitDeltasCommand(errorMessagePrefix, commandId, logBase2ConversionFactor, deltasInFftBins_dB);
        }

        public static EzairoCasSubmitUnroundedCommand CreateForGain(string errorMessagePrefix, int commandId, decimal sampleRateHz,
            int numberOfFftBins, IEnumerable<Point2D> deltaPoints_dB)
        {
            return Create(errorMessagePrefix, commandId, 6.02m, sampleRateHz, numberOfFftBins, deltaPoints_dB);
        }

        private static EzairoCasSubmitUnroundedCommand Create(string errorMessagePrefix, int commandId, decimal logBase2ConversionFactor,
            decimal sampleRateHz, int numberOfFftBins, IEnumerable<Point2D> deltaPoints_dB)
        {
            // Interpolates the delta points onto the bins defined by this sample rate and bin
            // count; validation then runs on the interpolated per-bin values.
            var fftBins = new FftBins(sampleRateHz, numberOfFftBins);
            return Create(errorMessagePrefix, commandId, logBase2ConversionFactor, fftBins.InterpolateToBins(deltaPoints_dB));
        }

        public static EzairoCasSubmitUnroundedCommand CreateForOutputMagnitude(string errorMessagePrefix, int commandId, decimal sampleRateHz,
            int numberOfFftBins, IEnumerable<Point2D> deltaPoints_dB)
        {
            // 3.01 is 10·log10(2), half the factor used for gain.
            return Create(errorMessagePrefix, commandId, 3.01m, sampleRateHz, numberOfFftBins, deltaPoints_dB);
        }

        private void ThrowIfParametersInvalid()
        {
            EzairoCasParameterChecker.ThrowIfDeltasInvalid(ErrorMessagePrefix, DeltasInFftBins_dB);
        }

        public override int GetCommandId()
        {
            return CommandId;
        }

        public override IEnumerable<decimal> CreateUnroundedDspWords()
        {
            // Materialised with ToList, so the words are computed once per call.
            return EzairoCasCommonMethods.CreateUnroundedDspDeltaWords(DeltasInFftBins_dB, LogBase2ConversionFactor).ToList();
        }
    }
}
