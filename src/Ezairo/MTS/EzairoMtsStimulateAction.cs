/*
 * Validates a stimulus request, sends it to the device as six words under one configuration
 * command, and then plays it out. DoAction runs the steps in a fixed order: check tone, level and
 * duration ranges, send the enter payload, run the registered activate action, sleep, run the
 * registered mute action, and send an all-zero payload to leave stimulus mode. SamplingRate drives
 * the Nyquist limit, the tone index, the duration word and the wait time. ExitStimulusMode is
 * public and static so that the stop action can send the same exit payload.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.MTS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PropertyItems;
    using PropertyItems.PropertyItemIds.Framework;
    using PropertyItems.PropertyItemIds.MTS;
    using Utilities;

    using static Utilities.CommonMath;
    using static PropertyItems.PropertyItemIds.MTS.MtsStimulateActionIds;

    /// <summary>
    /// Ezairo MTS start action.
    /// </summary>
    internal class EzairoMtsStimulateAction : EulearAction
    {
        /// <summary>
        /// The same command carries both payloads. Entering sends six words whose first word is 1,
        /// and exiting sends six zero words.
        /// </summary>
        private const int EzairoMtsConfigCommand = 0x8002D2;

        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoMtsStimulateAction"/> class.
        /// </summary>
        /// <param name="numFftBins">Number of FFT bins.</param>
        /// <param name="samplingRate">Sampling rate.</param>
        public EzairoMtsStimulateAction(int numFftBins, decimal samplingRate)
        {
            this.NumFftBins = numFftBins;
            this.SamplingRate = samplingRate;
        }

        /// <summary>
        /// Gets number of FFT bins.
        /// </summary>
        public int NumFftBins { get; private set; }

        /// <summary>
        /// Gets sampling rate in Hz.
        /// </summary>
        public decimal SamplingRate { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Validation comes first, so an out-of-range value throws before anything reaches the
            // device.
            this.ValidateProperties(eulearActionParams);
            this.EnterStimulusMode(eulearActionParams);
            this.StimulateAndWaitComplete(eulearActionParams);
            // This runs only when the earlier steps return normally. An exception from them leaves
            // the exit payload unsent.
            ExitStimulusMode(eulearActionParams);
            return EmptyActionResult;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            // These defaults must pass ValidateProperties. The 1500 Hz tone passes the Nyquist
            // check only when SamplingRate is at least 3000 Hz.
            var propertyItem = new PropertyItem[]
            {
                new NumericPropertyItem(ReferenceTone_Hz) { Value = 1000 },
                new NumericPropertyItem(SecondTone_Hz) { Value = 500 },
                new NumericPropertyItem(ThirdTone_Hz) { Value = 1500 },
                new NumericPropertyItem(Level_dB) { Value = 80 },
                new NumericPropertyItem(Duration_ms) { Value = 1000 }
            };

            return new PropertyGroup(MtsStimulateActionIds.Action, propertyItem);
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <inheritdoc />
        public override bool IsPublic()
        {
            return true;
        }

        private void ValidateProperties(EulearActionParams eulearActionParams)
        {
            var action = eulearActionParams.PropertyToActOn;
            this.ThrowIfToneFrequencyOutOfRange(action, ReferenceTone_Hz);
            this.ThrowIfToneFrequencyOutOfRange(action, SecondTone_Hz);
            this.ThrowIfToneFrequencyOutOfRange(action, ThirdTone_Hz);
            this.ThrowIfLevelOutOfRange(action);
            this.ThrowIfDurationOutOfRange(action);
        }

        private void ThrowIfToneFrequencyOutOfRange(PropertyItem propertyToActOn, string tonePropertyItemId)
        {
            // The upper limit is half the sampling rate, for example 8000 Hz at 16000 Hz. A tone
            // of 0 Hz also passes.
            decimal nyquist = this.SamplingRate / 2;
            ThrowIfOutOfRange(propertyToActOn, tonePropertyItemId, 0, nyquist, "Hz");
        }

        private void ThrowIfLevelOutOfRange(PropertyItem propertyToActOn)
        {
            ThrowIfOutOfRange(propertyToActOn, Level_dB, 1m, 140m, "dB");
        }

        private void ThrowIfDurationOutOfRange(PropertyItem propertyToActOn)
        {
            ThrowIfOutOfRange(propertyToActOn, Duration_ms, 5m, 25000m, "ms");
        }

        private static void ThrowIfOutOfRange(PropertyItem propertyToActOn, string propertyItemId, decimal min, decimal max, string units)
        {
            var item = propertyToActOn[propertyItemId].GetDecimal();
            // Both bounds are inclusive. The message names the action, the property and the
            // allowed range with its units.
            if (item < min || item > max)
            {
                throw new InvalidOperationException($"{MtsStimulateActionIds.Action} {propertyItemId} must be between {min} and {max} {units}");
            }
        }

        private void EnterStimulusMode(EulearActionParams eulearActionParams)
        {
            var action = eulearActionParams.PropertyToActOn;
            var referenceTone = action[ReferenceTone_Hz].GetDecimal();
            var secondTone = action[SecondTone_Hz].GetDecimal();
            var thirdTone = action[ThirdTone_Hz].GetDecimal();
            var level = action[Level_dB].GetDecimal();
            var duration = action[Duration_ms].GetDecimal();

            var programCalibration = eulearActionParams.GetCalibrationPropertyGroup();
            // The word order is: enable flag 1, three tone indices, level word, duration word. The
            // level word is calibrated at the reference tone only.
            var data = new[]
                        {
                            1,
                            this.CalculateToneIndexWord(referenceTone),
                            this.CalculateToneIndexWord(secondTone),
                            this.CalculateToneIndexWord(thirdTone),
                            this.CalculateLevelWord(level, referenceTone, programCalibration),
                            this.CalculateDurationWord(duration)
                        };

            eulearActionParams.ConnectionAgent.SendData(EzairoMtsConfigCommand, data.Select(x => (long)x));
        }

        private long CalculateToneIndexWord(decimal frequency)
        {
            // The frequency is scaled onto a 1024-step grid and rounded, and integer halving then
            // doubling forces the result even before it is clipped to 2..512. At 16000 Hz, 1000 Hz
            // gives 64 and 1050 Hz gives 67.2, which rounds to 67 and becomes 66. A 0 Hz tone is
            // raised to 2.
            var toneIndex = (int)ClipToLimits((decimal)((int)StandardRound(1024 * frequency / this.SamplingRate, 0) / 2 * 2), 2, 512); 
            return toneIndex;
        }

        private long CalculateLevelWord(decimal toneLeveldB, decimal referenceToneHz, PropertyGroup calibration)
        {
            // The output calibration curve is interpolated at the reference tone frequency, and
            // that single value sets the level for all three tones.
            var outputCalPoints = calibration.Scheme2OutputCal(false);
            var fittingCal = new PointCollection(outputCalPoints);
            var outputCalAtReferenceTone_dB = fittingCal.GetInterpolatedYValueAt(referenceToneHz);

            const decimal toneRefLevel = 4.8m;

            // The dB difference divided by 20 gives a power of ten for an amplitude ratio scaled
            // by 134217728 (2^27). Ratios above 8388607/134217728, about 1/16 or -24.08 dB, hit
            // the clip. For example, 80 dB with a calibration of 100 dB gives -24.8 dB, a ratio of
            // about 0.0575 and a word of about 7.72 million.
            var log20 = (double)(toneLeveldB - toneRefLevel - outputCalAtReferenceTone_dB) / 20;
            var amplitude = CommonMath.StandardRound(134217728m * (decimal)Math.Pow(10, log20), 0);
            var levelWord = (int)ClipToLimits(amplitude, 0, 8388607m);
            return levelWord;
        }

        private long CalculateDurationWord(decimal durationms)
        {
            // This is the duration in samples plus 1024, rounded, then capped at 8388607. For 1000
            // ms at 16000 Hz it gives 17024. The longest allowed duration, 25000 ms, gives 401024
            // at that rate.
            decimal stimulusBlockCount = StandardRound((durationms / 1000) * this.SamplingRate + 1024, 0);
            stimulusBlockCount = Math.Min(8388607m, stimulusBlockCount);
            return (long)stimulusBlockCount;
        }

        /// <summary>
        /// Mute runs only after the sleep, so the stimulus plays for the full wait.
        /// </summary>
        private void StimulateAndWaitComplete(EulearActionParams eulearActionParams)
        {
            this.Activate(eulearActionParams);
            this.WaitStimulateComplete(eulearActionParams);
            this.Mute(eulearActionParams);
        }

        private void Activate(EulearActionParams eulearActionParams)
        {
            // The activate action is looked up by name in the action store and run with the same
            // parameters and property.
            eulearActionParams.ActionStore.GetEulearActionByName(ActivateActionIds.Action).DoAction(eulearActionParams);
        }

        private void Mute(EulearActionParams eulearActionParams)
        {
            eulearActionParams.ActionStore.GetEulearActionByName(MuteActionIds.Action).DoAction(eulearActionParams);
        }

        private void WaitStimulateComplete(EulearActionParams eulearActionParams)
        {
            // Completion is not reported by the device. The wait is a wall-clock sleep through
            // TimeServices, based on the requested duration.
            decimal duration = (decimal)eulearActionParams.PropertyToActOn[Duration_ms].GetDecimal();

            // Also account for the circular buffer to be filled with initial data.
            decimal bufferLoadTime = 9024000 / this.SamplingRate;

            // At 16000 Hz the buffer load time is 9024000 / 16000 = 564 ms, so a 1000 ms stimulus
            // sleeps 1564 ms.
            eulearActionParams.TimeServices.Sleep(
                TimeSpan.FromMilliseconds((double)(duration + bufferLoadTime)));
        }

        public static void ExitStimulusMode(EulearActionParams eulearActionParams)
        {
            // The zero payload has the same six-word length as the enter payload.
            var data = Enumerable.Repeat(0L, 6);
            eulearActionParams.ConnectionAgent.SendData(EzairoMtsConfigCommand, data);
        }
    }
}
