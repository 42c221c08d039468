/*
 * Plays a three-tone stimulus. DoAction first validates the tone, level and duration properties.
 * It then sends a configuration command whose first word is 1, followed by tone, level and
 * duration words, and runs the store's activate action. It sleeps for the duration plus a margin,
 * runs the mute action, and finally sends the same command with six zero words. Every word derives
 * from the sample rate and bin count of the FftBins given at construction, and the level word also
 * uses calibration. The zero-word exit is public static so the stop action can send it on its own.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.MTS
{
    using System;
    using System.Collections.Generic;
    using PropertyItems;
    using PropertyItems.PropertyItemIds.Framework;
    using PropertyItems.PropertyItemIds.MTS;
    using System.Linq;
    using Utilities;
    using WordRepacker = Utilities.WordRepacker;

    internal class WolverineMtsStimulateAction : EulearAction
    {
        private const int MtsConfigCommand = 223;

        public WolverineMtsStimulateAction(FftBins fftBins)
        {
            FftBins = fftBins;
        }

        public FftBins FftBins { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Validation runs first, so nothing is sent to the device when any value is out of
            // range.
            ValidatePropertyToActOn(eulearActionParams);

            EnterStimulusMode(eulearActionParams);
            StimulateAndWaitComplete(eulearActionParams);
            ExitStimulusMode(eulearActionParams);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // These defaults pass ValidatePropertyToActOn as long as the Nyquist rate is at least
            // 1500 Hz.
            var properties = new PropertyItem[]
            {
                new NumericPropertyItem(MtsStimulateActionIds.ReferenceTone_Hz) { Value = 1000 },
                new NumericPropertyItem(MtsStimulateActionIds.SecondTone_Hz)    { Value =  500 },
                new NumericPropertyItem(MtsStimulateActionIds.ThirdTone_Hz)     { Value = 1500 },
                new NumericPropertyItem(MtsStimulateActionIds.Level_dB)         { Value =  80 },
                new NumericPropertyItem(MtsStimulateActionIds.Duration_ms)      { Value = 1000 },
            };
            return new PropertyGroup(MtsStimulateActionIds.Action, properties);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private void EnterStimulusMode(EulearActionParams eulearActionParams)
        {
            PropertyItem propertyToActOn = eulearActionParams.PropertyToActOn;
            decimal referenceToneHz = propertyToActOn[MtsStimulateActionIds.ReferenceTone_Hz].GetDecimal();
            decimal secondToneHz    = propertyToActOn[MtsStimulateActionIds.SecondTone_Hz].GetDecimal();
            decimal thirdToneHz     = propertyToActOn[MtsStimulateActionIds.ThirdTone_Hz].GetDecimal();
            decimal levelLeveldB    = propertyToActOn[MtsStimulateActionIds.Level_dB].GetDecimal();
            decimal durationms      = propertyToActOn[MtsStimulateActionIds.Duration_ms].GetDecimal();

            PropertyGroup calibration = eulearActionParams.GetCalibrationPropertyGroup();
            // Six words, each packed into 20 bits: a start flag, three tone indices, the level and
            // the duration.
            var submitWords = new long[]
            {
                1, // start
                CalculateToneIndexWord(referenceToneHz),
                CalculateToneIndexWord(secondToneHz),
                CalculateToneIndexWord(thirdToneHz),
                CalculateLevelWord(levelLeveldB, referenceToneHz, calibration),
                CalculateDurationWord(durationms),
            };

            var submitBytes = WordRepacker.Word20BitToBytes.Pack(submitWords);
            eulearActionParams.ConnectionAgent.SendData(MtsConfigCommand, submitBytes);
        }

        public static void ExitStimulusMode(EulearActionParams eulearActionParams)
        {
            // Six zeros mirror the layout sent by EnterStimulusMode, with the leading start word
            // cleared.
            IEnumerable<long> exitStimulusModeWords = Enumerable.Repeat(0L, 6);
            var exitStimulusModeBytes = WordRepacker.Word20BitToBytes.Pack(exitStimulusModeWords);
            eulearActionParams.ConnectionAgent.SendData(MtsConfigCommand, exitStimulusModeBytes);
        }

        private long CalculateToneIndexWord(decimal frequency)
        {
            // Maps a frequency to a 128-point index: frequency / sample rate * 128, rounded and
            // clipped to 1..63. At a 16000 Hz sample rate, 1000 Hz gives 8 and 1500 Hz gives 12. A
            // tone exactly at the Nyquist rate gives 64 and is clipped to 63, and 0 Hz clips up to
            // 1.
            return (long)CommonMath.ClipToLimits(CommonMath.StandardRound(frequency / FftBins.SampleRateHz * 128m, 0), 1, 63);
        }

        private long CalculateLevelWord(decimal toneLeveldB, decimal referenceToneHz, PropertyItem calibration)
        {
            // Calibration is interpreted with a zero gain adjustment for every FFT bin. The
            // total-output curve is sampled only at the reference tone, so one offset applies to
            // the whole stimulus level.
            var zeroGainAdjusts = new decimal[FftBins.NumberOfBins];
            var calInterpreter = new CalibrationInterpreterScheme1(calibration, zeroGainAdjusts, FftBins);
            decimal totalOutputReferenceTone = calInterpreter.TotalOutputCalPoints.GetInterpolatedYValueAt(referenceToneHz);

            int channelCompensation = WolverineCommonMethods.GetChannelCompensation(FftBins.NumberOfBins);

            double scaledLevel = (double)((toneLeveldB - 4.8m + totalOutputReferenceTone) / 3.01m);
            // The dB value is offset by the reference-tone calibration and divided by 3.01, then
            // used as a power-of-two exponent after subtracting the channel compensation. Because
            // 8388608 exceeds 0x7FFFF, the cap applies unless scaledLevel - channelCompensation +
            // 1 is below -8.
            return Math.Min(CommonMath.StandardRound(8388608d * Math.Pow(2d, (scaledLevel - channelCompensation + 1d) / 2d)), 0x7FFFF);
        }

        private long CalculateDurationWord(decimal durationms)
        {
            // Sample count for the duration plus 1024, truncated by the cast and capped at
            // 0x7FFFF. At 16000 Hz, 1000 ms gives 17024, and the 25000 ms maximum gives 401024,
            // which is still under the cap.
            long count = (long)(durationms / 1000m * FftBins.SampleRateHz + 1024m);
            count = Math.Min(0x7FFFF, count);
            return count;
        }

        /// <summary>
        /// Mute runs only after the sleep in WaitStimulateComplete returns.
        /// </summary>
        private void StimulateAndWaitComplete(EulearActionParams eulearActionParams)
        {
            Activate(eulearActionParams);
            WaitStimulateComplete(eulearActionParams);
            Mute(eulearActionParams);
        }

        private void Activate(EulearActionParams eulearActionParams)
        {
            // Runs whichever action the store holds under ActivateActionIds.Action, with these
            // same parameters; Mute does the same for MuteActionIds.Action.
            eulearActionParams.ActionStore.GetEulearActionByName(ActivateActionIds.Action).DoAction(eulearActionParams);
        }

        private void Mute(EulearActionParams eulearActionParams)
        {
            eulearActionParams.ActionStore.GetEulearActionByName(MuteActionIds.Action).DoAction(eulearActionParams);
        }

        private void WaitStimulateComplete(EulearActionParams eulearActionParams)
        {
            decimal durationMilliseconds = eulearActionParams.PropertyToActOn[MtsStimulateActionIds.Duration_ms].GetDecimal();
            // The margin scales inversely with the sample rate: at 16000 Hz it is 564 ms, so a
            // 1000 ms stimulus sleeps for 1564 ms.
            decimal additionalMillisecondsToAccountForTimingVariability = 9024000m / FftBins.SampleRateHz;
            eulearActionParams.TimeServices.Sleep(TimeSpan.FromMilliseconds((double)(durationMilliseconds + additionalMillisecondsToAccountForTimingVariability)));
        }

        private void ValidatePropertyToActOn(EulearActionParams eulearActionParams)
        {
            PropertyItem propertyToActOn = eulearActionParams.PropertyToActOn;
            ThrowIfToneFrequencyOutOfRange(propertyToActOn, MtsStimulateActionIds.ReferenceTone_Hz);
            ThrowIfToneFrequencyOutOfRange(propertyToActOn, MtsStimulateActionIds.SecondTone_Hz);
            ThrowIfToneFrequencyOutOfRange(propertyToActOn, MtsStimulateActionIds.ThirdTone_Hz);

            ThrowIfLevelOutOfRange(propertyToActOn);
            ThrowIfDurationOutOfRange(propertyToActOn);
        }

        private void ThrowIfToneFrequencyOutOfRange(PropertyItem propertyToActOn, string tonePropertyItemId)
        {
            // Tones may range from 0 Hz up to and including the Nyquist rate; values at either
            // edge are still clipped by CalculateToneIndexWord.
            decimal nyquistRateHz = FftBins.NyquistRateHz;
            ThrowIfOutOfRange(propertyToActOn, tonePropertyItemId, decimal.Zero, nyquistRateHz, "Hz");
        }

        private void ThrowIfLevelOutOfRange(PropertyItem propertyToActOn)
        {
            ThrowIfOutOfRange(propertyToActOn, MtsStimulateActionIds.Level_dB, decimal.One, 140, "dB");
        }

        private void ThrowIfDurationOutOfRange(PropertyItem propertyToActOn)
        {
            ThrowIfOutOfRange(propertyToActOn, MtsStimulateActionIds.Duration_ms, 5, 25000, "ms");
        }

        private static void ThrowIfOutOfRange(PropertyItem propertyToActOn, string propertyItemId, decimal min, decimal max, string units)
        {
            decimal value = propertyToActOn[propertyItemId].GetDecimal();
            // Both bounds are inclusive. The message names the action, the property ID, the range
            // and the units.
            if (value < min || value > max)
            {
                throw new ArgumentException($"{MtsStimulateActionIds.Action} {propertyItemId} must be between {min} and {max} {units}");
            }
        }
    }
}
