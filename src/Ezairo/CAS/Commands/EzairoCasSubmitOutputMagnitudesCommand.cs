/*
 * Produces unrounded DSP words for output magnitude targets, one value per FFT bin. The public
 * Create interpolates the target and output calibration curves onto the bins for the given sample
 * rate and bin count. The private Create and the constructor store both lists and check the
 * magnitudes, and CreateUnroundedDspWords combines the two lists through the shared helper. The
 * command id is passed in rather than derived.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
	internal class EzairoCasSubmitOutputMagnitudesCommand : EzairoCasSubmitUnroundedCommand
	{
		private EzairoCasSubmitOutputMagnitudesCommand(string errorMessagePrefix, int commandId, IEnumerable<decimal> outputMagnitudesInFftBins_dBSPL, IEnumerable<decimal> outputCalInFftBins_dB)
		{
			ErrorMessagePrefix = errorMessagePrefix;
			CommandId = commandId;
			// ToList materialises both sequences once, so the interpolation is not re-run later
			// and validation sees the same values that are submitted.
			OutputMagnitudesInFftBins_dBSPL = outputMagnitudesInFftBins_dBSPL.ToList();
			OutputCalInFftBins_dB = outputCalInFftBins_dB.ToList();
			ThrowIfParametersInvalid();
		}

		private string ErrorMessagePrefix { get; set; }
		private int CommandId { get; set; }
		private IList<decimal> OutputMagnitudesInFftBins_dBSPL { get; set; }
		private IList<decimal> OutputCalInFftBins_dB { get; set; }

		public static EzairoCasSubmitOutputMagnitudesCommand Create(string errorMessagePrefix, int commandId, decimal sampleRateHz, int numberOfFftBins, IEnumerable<Point2D> targetPoints_dBSPL, IEnumerable<Point2D> outputCalPoints_dB)
		{
			var fftBins = new FftBins(sampleRateHz, numberOfFftBins);
			return Create(errorMessagePrefix, commandId, fftBins.InterpolateToBins(targetPoints_dBSPL), fftBins.InterpolateToBins(outputCalPoints_dB));
		}

		private static EzairoCasSubmitOutputMagnitudesCommand Create(string errorMessagePrefix, int commandId, IEnumerable<decimal> targetsInFftBins_dBSPL, IEnumerable<decimal> outputCalInFftBins_dB)
		{
			return new EzairoCasSubmitOutputMagnitudesCommand(errorMessagePrefix, commandId, targetsInFftBins_dBSPL, outputCalInFftBins_dB);
		}

		private void ThrowIfParametersInvalid()
		{
			// Only the magnitudes are checked here; the calibration list goes to the word builder
			// as given.
			EzairoCasParameterChecker.ThrowIfOutputMagnitudesInvalid(ErrorMessagePrefix, OutputMagnitudesInFftBins_dBSPL);
		}

		public override int GetCommandId()
		{
			return CommandId;
		}

		public override IEnumerable<decimal> CreateUnroundedDspWords()
		{
			return EzairoCasCommonMethods.CreateUnroundedDspOutputMagnitudeWords(OutputMagnitudesInFftBins_dBSPL, OutputCalInFftBins_dB).ToList();
		}
	}
}
