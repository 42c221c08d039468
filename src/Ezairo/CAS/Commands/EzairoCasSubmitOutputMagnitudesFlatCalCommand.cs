/*
 * Produces unrounded DSP output magnitude words from one MOL level and one output calibration
 * value, shaped across FFT bins by a list of per-bin offsets. CreateForReferenceFrequency reduces
 * full MOL and calibration curves to those two scalars by interpolating each at a reference
 * frequency. It then goes through Create to the constructor, which stores and validates the
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
	internal class EzairoCasSubmitOutputMagnitudesFlatCalCommand : EzairoCasSubmitUnroundedCommand
	{
		private EzairoCasSubmitOutputMagnitudesFlatCalCommand(string errorMessagePrefix, int commandId, decimal mol_dBSPL, decimal outputCal_dB, IEnumerable<decimal> flatMolOffsetsInFftBins_dB)
		{
			FlatCalOffsetsInFftBins_dB = flatMolOffsetsInFftBins_dB.ToList();
			ErrorMessagePrefix = errorMessagePrefix;
			CommandId = commandId;
			Mol_dBSPL = mol_dBSPL;
			OutputCal_dB = outputCal_dB;
			ThrowIfParametersInvalid();
		}

		private string ErrorMessagePrefix { get; set; }
		private int CommandId { get; set; }
		private decimal Mol_dBSPL { get; set; }
		private decimal OutputCal_dB { get; set; }
		private IList<decimal> FlatCalOffsetsInFftBins_dB { get; set; }

		public static EzairoCasSubmitUnroundedCommand CreateForReferenceFrequency(string errorMessagePrefix, int commandId, IEnumerable<Point2D> molPoints_dBSPL, IEnumerable<Point2D> outputCalPoints_dB, decimal referenceFrequencyHz, IEnumerable<decimal> flatMolOffsetsInFftBins_dB)
		{
			// Example: with a reference frequency of 1000 Hz, each point list is wrapped in a
			// PointCollection and only its interpolated y value at 1000 Hz is kept; the rest of
			// the curve is not used.
			System.Func<IEnumerable<Point2D>, decimal> getValueAtReferenceFrequency = points => new PointCollection(points).GetInterpolatedYValueAt(referenceFrequencyHz);
			return Create(errorMessagePrefix, commandId, getValueAtReferenceFrequency(molPoints_dBSPL), getValueAtReferenceFrequency(outputCalPoints_dB), flatMolOffsetsInFftBins_dB);
		}

		/// <summary>
		/// This returns the base type, so the result can be passed wherever an
		/// EzairoCasSubmitUnroundedCommand is taken, such as the channel-averaging decorator.
		/// </summary>
		public static EzairoCasSubmitUnroundedCommand Create(string errorMessagePrefix, int commandId, decimal mol_dBSPL, decimal outputCal_dB, IEnumerable<decimal> flatMolOffsetsInFftBins_dB)
		{
			return new EzairoCasSubmitOutputMagnitudesFlatCalCommand(errorMessagePrefix, commandId, mol_dBSPL, outputCal_dB, flatMolOffsetsInFftBins_dB);
		}

		private void ThrowIfParametersInvalid()
		{
			EzairoCasParameterChecker.ThrowIfOutputMagnitudeInvalid(ErrorMessagePrefix, Mol_dBSPL);
			EzairoCasParameterChecker.ThrowIfOffsetsInvalid(FlatCalOffsetsInFftBins_dB, ErrorMessagePrefix + " FlatCalOffsetsInFftBins");
		}

		public override int GetCommandId()
		{
			return CommandId;
		}

		public override IEnumerable<decimal> CreateUnroundedDspWords()
		{
			return EzairoCasCommonMethods.CreateUnroundedDspOutpuMagnitudeWithFlatCalWords(FlatCalOffsetsInFftBins_dB, Mol_dBSPL, OutputCal_dB).ToList();
		}
	}
}
