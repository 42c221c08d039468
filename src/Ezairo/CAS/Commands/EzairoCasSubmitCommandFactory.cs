/*
 * Builds submit commands for one CAS module, each pairing an error-message prefix with a command
 * id derived from the module's base command number. The sample rate, bin count and calibration
 * points are passed on to the specific command classes, which do the actual building. Mol, Comf
 * and Aud share the output-magnitude builder, while max and min gains share the gain builder.
 * Delta commands go through two entry points: output magnitude or gain. Flat mode is offered for
 * Mol and max gain: flat offset points are first interpolated onto the FFT bins and then tied to a
 * reference frequency.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS.Commands
{
    internal class EzairoCasSubmitCommandFactory
    {
        /// <summary>
        /// Set once in the constructor and added to every command id below, so one factory instance
        /// yields ids for a single base number only.
        /// </summary>
        private readonly int shiftedBaseCommandNumber;

        private const string MolErrorMsgPrefix = "Mol";
        private const string ComfErrorMsgPrefix = "Comf";
        private const string AudErrorMsgPrefix = "Aud";

        private const string MaxGainErrorMsgPrefix = "MaxGain";
        /// <summary>
        /// Used by the check that compares min gains against max gains, so errors from that check
        /// carry both names.
        /// </summary>
        private const string MinGainErrorMsgPrefix = "MaxGain - MinGain";

        private const string MolDeltaErrorMsgPrefix = "MolDelta";
        private const string ComfDeltaErrorMsgPrefix = "ComfDelta";
        private const string AudDeltaErrorMsgPrefix = "AudDelta";
        private const string MaxGainDeltaErrorMsgPrefix = "MaxGainDelta";

        public EzairoCasSubmitCommandFactory(int baseCommandNumber)
        {
            // Shifting by 4 leaves the low nibble of each id at 2; for example, base 0x83 becomes
            // 0x830, so SubmitMolCommandId is 0x800002 + 0x830 = 0x800832.
            shiftedBaseCommandNumber = baseCommandNumber << 4;
        }

        /// <summary>
        /// The ids are spaced 0x1000 apart, so any shifted base below 0x1000 (a base up to 0xFF)
        /// cannot make two command ids of the same factory collide.
        /// </summary>
        private int SubmitMolCommandId => 0x800002 + shiftedBaseCommandNumber;
        private int SubmitComfCommandId => 0x801002 + shiftedBaseCommandNumber;
        private int SubmitAudCommandId => 0x802002 + shiftedBaseCommandNumber;

        private int SubmitMaxGainCommandId => 0x803002 + shiftedBaseCommandNumber;
        private int SubmitMinGainCommandId => 0x805002 + shiftedBaseCommandNumber;

        private int SubmitMolDeltasCommandId => 0x807002 + shiftedBaseCommandNumber;
        private int SubmitComfDeltasCommandId => 0x808002 + shiftedBaseCommandNumber;
        private int SubmitAudDeltasCommandId => 0x809002 + shiftedBaseCommandNumber;
        private int SubmitMaxGainDeltasCommandId => 0x80A002 + shiftedBaseCommandNumber;

        /// <summary>
        /// Flat mode builds its command from the reference frequency plus the offsets interpolated
        /// onto bins. Otherwise the MOL points are submitted per bin using the sample rate and bin
        /// count.
        /// </summary>
        public EzairoCasSubmitUnroundedCommand CreateSubmitMolCommand(decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> molPoints_dBSPL,
            IEnumerable<Point2D> outputCalPoints_dB, bool useFlatMolMode, decimal referenceFrequencyHz,
            IEnumerable<Point2D> flatMolOffsetPoints_dB)
        {
            // Describes the bin layout for this sample rate and bin count; the flat branch uses it
            // to map the offset points onto bins.
            var fftBins = new FftBins(sampleRateHz, numberOfFftBins);

            return useFlatMolMode
                ? EzairoCasSubmitOutputMagnitudesFlatCalCommand.CreateForReferenceFrequency(MolErrorMsgPrefix,
                    SubmitMolCommandId,
                    molPoints_dBSPL,
                    outputCalPoints_dB, referenceFrequencyHz, fftBins.InterpolateToBins(flatMolOffsetPoints_dB))
                : EzairoCasSubmitOutputMagnitudesCommand.Create(MolErrorMsgPrefix, SubmitMolCommandId, sampleRateHz,
                    numberOfFftBins,
                    molPoints_dBSPL,
                    outputCalPoints_dB);
        }

        public EzairoCasSubmitUnroundedCommand CreateSubmitComfCommand(decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> comfPoints_dBSPL,
            IEnumerable<Point2D> outputCalPoints_dB)
        {
            return EzairoCasSubmitOutputMagnitudesCommand.Create(ComfErrorMsgPrefix, SubmitComfCommandId, sampleRateHz,
                numberOfFftBins,
                comfPoints_dBSPL,
                outputCalPoints_dB);
        }

        public EzairoCasSubmitUnroundedCommand CreateSubmitAudCommand(decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> audPoints_dBSPL,
            IEnumerable<Point2D> outputCalPoints_dB)
        {
            return EzairoCasSubmitOutputMagnitudesCommand.Create(AudErrorMsgPrefix, SubmitAudCommandId, sampleRateHz,
                numberOfFftBins,
                audPoints_dBSPL,
                outputCalPoints_dB);
        }

        public EzairoCasSubmitUnroundedCommand CreateSubmitMaxGainCommand(decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> maxGainPoints_dB, IEnumerable<Point2D> inputCalPoints_dB,
            IEnumerable<Point2D> outputCalPoints_dB,
            IEnumerable<decimal> gainAdjustsInFftBins_dB, bool useFlatGainMode, decimal referenceFrequencyHz,
            IEnumerable<Point2D> flatGainOffsetPoints_dB)
        {
            var fftBins = new FftBins(sampleRateHz, numberOfFftBins);

            // Materialised once because the non-flat path enumerates the points twice: once for
            // the gain check and once inside Create.
            var maxGainPoints = maxGainPoints_dB as IList<Point2D> ?? maxGainPoints_dB.ToList();

            // Flat mode returns here, so the ThrowIfGainsInvalid check below runs only on the
            // non-flat path.
            if (useFlatGainMode)
            {
                return EzairoCasSubmitGainFlatCalCommand.CreateForReferenceFrequency(MaxGainErrorMsgPrefix,
                    SubmitMaxGainCommandId,
                    maxGainPoints, inputCalPoints_dB,
                    outputCalPoints_dB, referenceFrequencyHz, gainAdjustsInFftBins_dB,
                    fftBins.InterpolateToBins(flatGainOffsetPoints_dB));
            }

            // Only the Y values (gains in dB) are checked; the X values pass through unchecked.
            EzairoCasParameterChecker.ThrowIfGainsInvalid(MaxGainErrorMsgPrefix, maxGainPoints.Select(p => p.Y));

            return EzairoCasSubmitGainCommand.Create(SubmitMaxGainCommandId, sampleRateHz,
                numberOfFftBins, maxGainPoints, inputCalPoints_dB, outputCalPoints_dB, gainAdjustsInFftBins_dB);
        }

        public EzairoCasSubmitUnroundedCommand CreateSubmitMinGainCommand(decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> maxGainPoints_dB, IEnumerable<Point2D> minGainPoints_dB,
            IEnumerable<Point2D> inputCalPoints_dB,
            IEnumerable<Point2D> outputCalPoints_dB, IEnumerable<decimal> gainAdjustsInFftBins_dB)
        {
            // Materialised because the points are enumerated for the check and then again by
            // Create; maxGainPoints_dB is read only by the checker and is not submitted.
            var minGainPoints = minGainPoints_dB as IList<Point2D> ?? minGainPoints_dB.ToList();

            // Validation runs before building, so an invalid min/max pair throws and no command is
            // created.
            EzairoCasParameterChecker.ThrowIfMinGainsInvalid(MinGainErrorMsgPrefix, minGainPoints.Select(p => p.Y),
                maxGainPoints_dB.Select(p => p.Y));

            return EzairoCasSubmitGainCommand.Create(SubmitMinGainCommandId, sampleRateHz, numberOfFftBins,
                minGainPoints, inputCalPoints_dB, outputCalPoints_dB, gainAdjustsInFftBins_dB);
        }

        /// <summary>
        /// The delta commands take only points, with no calibration data; the Mol, Comf and Aud
        /// deltas share CreateForOutputMagnitude.
        /// </summary>
        public EzairoCasSubmitUnroundedCommand CreateSubmitMolDeltasCommand(decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> molDeltaPoints_dBSPL)
        {
            return EzairoCasSubmitDeltasCommand.CreateForOutputMagnitude(MolDeltaErrorMsgPrefix,
                SubmitMolDeltasCommandId, sampleRateHz, numberOfFftBins, molDeltaPoints_dBSPL);
        }

        public EzairoCasSubmitUnroundedCommand CreateSubmitComfDeltasCommand(decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> comfDeltaPoints_dB)
        {
            return EzairoCasSubmitDeltasCommand.CreateForOutputMagnitude(ComfDeltaErrorMsgPrefix,
                SubmitComfDeltasCommandId, sampleRateHz, numberOfFftBins, comfDeltaPoints_dB);
        }

        public EzairoCasSubmitUnroundedCommand CreateSubmitAudDeltasCommand(decimal sampleRateHz, int numberOfFftBins,
            IEnumerable<Point2D> audDeltaPoints_dB)
        {
            return EzairoCasSubmitDeltasCommand.CreateForOutputMagnitude(AudDeltaErrorMsgPrefix,
                SubmitAudDeltasCommandId, sampleRateHz, numberOfFftBins, audDeltaPoints_dB);
        }

        /// <summary>
        /// Unlike the other delta commands, max-gain deltas go through CreateForGain.
        /// </summary>
        public EzairoCasSubmitUnroundedCommand CreateSubmitMaxGainDeltasCommand(decimal sampleRateHz,
            int numberOfFftBins, IEnumerable<Point2D> maxGainDeltaPoints_dBSPL)
        {
            return EzairoCasSubmitDeltasCommand.CreateForGain(MaxGainDeltaErrorMsgPrefix,
                SubmitMaxGainDeltasCommandId, sampleRateHz, numberOfFftBins, maxGainDeltaPoints_dBSPL);
        }
    }
}
