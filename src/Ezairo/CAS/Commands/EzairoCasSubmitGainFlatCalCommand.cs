/*
 * Builds an unrounded gain command whose gain, input calibration and output calibration are single
 * dB values rather than per-bin curves. These scalars are combined with per-bin gain adjusts and
 * flat calibration offsets. CreateForReferenceFrequency reduces each point curve to its
 * interpolated value at one reference frequency, then calls Create, which takes the scalars
 * directly. The gain and the offsets are validated in the constructor, so bad values fail when the
 * command is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
    internal class EzairoCasSubmitGainFlatCalCommand : EzairoCasSubmitUnroundedCommand
    {
        private EzairoCasSubmitGainFlatCalCommand(string errorMessagePrefix, int commandId, decimal gain_dB, decimal inputCal_dB,
            decimal outputCal_dB, IEnumerable<decimal> gainAdjustsInFftBins_dB, IEnumerable<decimal> flatCalOffsetsInFftBins_dB)
        {
            // Every field is assigned before ThrowIfParametersInvalid runs, because it reads
            // Gain_dB and FlatCalOffsetsInFftBins_dB. Both lists are copied, so later word
            // creation sees exactly the values that were checked.
            GainAdjustsInFftBins_dB = gainAdjustsInFftBins_dB.ToList();
            ErrorMessagePrefix = errorMessagePrefix;
            CommandId = commandId;
            Gain_dB = gain_dB;
            InputCal_dB = inputCal_dB;
            OutputCal_dB = outputCal_dB;
            FlatCalOffsetsInFftBins_dB = flatCalOffsetsInFftBins_dB.ToList();
            ThrowIfParametersInvalid();
        }
        
        private IList<decimal> GainAdjustsInFftBins_dB { get; set; }
        private string ErrorMessagePrefix { get; set; }

        private int CommandId { get; set; }
        private decimal Gain_dB { get; set; }
        private decimal InputCal_dB { get; set; }
        private decimal OutputCal_dB { get; set; }
        private IList<decimal> FlatCalOffsetsInFftBins_dB { get; set; }

        public static EzairoCasSubmitUnroundedCommand CreateForReferenceFrequency(string errorMessagePrefix, int commandId,
            IEnumerable<Point2D> gainPoints_dB,
            IEnumerable<Point2D> inputCalPoints_dB,
            IEnumerable<Point2D> outputCalPoints_dB,
            decimal referenceFrequencyHz,
            IEnumerable<decimal> gainAdjustsInFftBins_dB,
            IEnumerable<decimal> flatCalOffsetsInFftBins_dB)
        {
            // Each curve is wrapped in a PointCollection and sampled at referenceFrequencyHz, so
            // only one value per curve survives; the shape of a curve away from that frequency has
            // no effect on the command.
            Func<IEnumerable<Point2D>, decimal> YValueAtReferenceFrequency_dB =
                points => new PointCollection(points).GetInterpolatedYValueAt(referenceFrequencyHz);

            return Create(errorMessagePrefix, commandId, YValueAtReferenceFrequency_dB(gainPoints_dB),
                YValueAtReferenceFrequency_dB(inputCalPoints_dB),
                YValueAtReferenceFrequency_dB(outputCalPoints_dB),
                gainAdjustsInFftBins_dB,
                flatCalOffsetsInFftBins_dB);
        }

        public static EzairoCasSubmitUnroundedCommand Create(string errorMessagePrefix, int commandId, decimal gain_dB, decimal inputCal_dB, decimal outputCal_dB,
            IEnumerable<decimal> gainAdjustsInFftBins_dB, IEnumerable<decimal> flatCalOffsetsInFftBins_dB)
        {
            return new EzairoCasSubmitGainFlatCalCommand(errorMessagePrefix, commandId, gain_dB, inputCal_dB, outputCal_dB, gainAdjustsInFftBins_dB,
                flatCalOffsetsInFftBins_dB);
        }

        public override int GetCommandId()
        {
            return CommandId;
        }

        private void ThrowIfParametersInvalid()
        {
            EzairoCasParameterChecker.ThrowIfGainInvalid(ErrorMessagePrefix, Gain_dB);
            // The prefix gets a suffix here, so offset errors can be told apart from gain errors
            // in the message.
            EzairoCasParameterChecker.ThrowIfOffsetsInvalid(FlatCalOffsetsInFftBins_dB, ErrorMessagePrefix + " FlatCalOffsetsInFftBins");
        }

        public override IEnumerable<decimal> CreateUnroundedDspWords()
        {
            // Materialised with ToList, so each call computes the words once.
            return EzairoCasCommonMethods.CreateUnroundedDspGainWithFlatCalWords(
                FlatCalOffsetsInFftBins_dB, Gain_dB, GainAdjustsInFftBins_dB, InputCal_dB, OutputCal_dB).ToList();
        }
    }
}
