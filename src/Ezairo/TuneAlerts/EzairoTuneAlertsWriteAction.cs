/*
 * Writes one tune-alert event to the device as a single block write from offset 0: the event's
 * header word followed by four words per note. The header packs enabled into bit 0 and the custom
 * id into bits 4–23. A note whose level, frequency and duration are all zero becomes four zero
 * words. Any other note becomes a level word, two oscillator coefficient words and a duration
 * word. The level depends on InjectAtInput and on the input or output calibration curve at the
 * note frequency. The coefficients and duration depend on the SampleRate and NumFftBins fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.TuneAlerts
{
    internal class EzairoTuneAlertsWriteAction : EulearAction
    {
        /// <summary>
        /// SampleRate sets the frequency limit, the coefficient phase step and the duration
        /// conversion; NumFftBins divides the duration in samples, so a zero value makes
        /// GetDurationWord throw.
        /// </summary>
        public EzairoTuneAlertsWriteAction(TuneAlertsEventsInfo eventsInfo, int numFftBins, decimal sampleRate)
        {
            EventsInfo = eventsInfo;
            NumFftBins = numFftBins;
            SampleRate = sampleRate;
        }

        public TuneAlertsEventsInfo EventsInfo { get; private set; }

        public int NumFftBins { get; private set; }
        public decimal SampleRate { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            string eventName = eulearActionParams.PropertyToActOn[PropertyItemIds.TuneAlerts.TuneAlertsWriteActionIds.EventNameToWrite].AsChoice().Value.ChoiceIdentifier;
            int eventId = EventsInfo.EventIdFromEventName(eventName);
            int blockZeroReadCommand = EzairoTuneAlertsCommandCalculator.GetReadCommandForEventId(eventId);
            int blockZeroWriteCommand = EzairoTuneAlertsCommandCalculator.GetWriteCommandForEventId(eventId);

            // Every word, with every validation, is built into a list before the reader/writer
            // exists, so an invalid event throws before any device traffic.
            IEnumerable<long> wordsToSubmit = GetSubmitWordsForEvent(eventName, eulearActionParams);

            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];
            var readerWriter = new EzairoReaderWriter16WordBlocks(18, connectionAgent, commandHistory, blockZeroWriteCommand, blockZeroReadCommand);

            readerWriter.Write(0, wordsToSubmit);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var propertyItems = new[]
            {
                EventsInfo.CreateEventChoicePropertyItem(PropertyItemIds.TuneAlerts.TuneAlertsWriteActionIds.EventNameToWrite)
            };

            return new PropertyGroup(PropertyItemIds.TuneAlerts.TuneAlertsWriteActionIds.Action, propertyItems);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private IEnumerable<long> GetSubmitWordsForEvent(string eventName, EulearActionParams eulearActionParams)
        {
            var tuneAlertsModule = eulearActionParams
                                  .DeviceToActOn
                                  .Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules]
                                  [PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.TuneAlertsModule];

            // InjectAtInput is read at module level and so applies to every event's notes alike.
            bool injectAtInput = tuneAlertsModule
                                [PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.InjectAtInput].AsBool();

            var eventPropertyItem = tuneAlertsModule[eventName];

            bool enabled = eventPropertyItem[PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.Enabled].AsBool();

            int customId = (int)eventPropertyItem
                    [PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.CustomId].GetDecimal();

            var notes = (PropertyGroup)eventPropertyItem[PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.Notes];

            IEnumerable<Point2D> inputCalPoints = eulearActionParams.Scheme2FrontInputCal(false);
            IEnumerable<Point2D> outputCalPoints = eulearActionParams.Scheme2OutputCal(false);

            var inputCal = new PointCollection(inputCalPoints);
            var outputCal = new PointCollection(outputCalPoints);

            long enabledAndCustomIdWord = GetEnabledAndCustomIdWord(enabled, customId, eventPropertyItem.Identifier);
            IEnumerable<long> noteWords = GetNoteSubmitWordsFromNotesGroup(notes, injectAtInput, inputCal, outputCal, eventPropertyItem.Identifier);

            return new[] { enabledAndCustomIdWord }.Concat(noteWords);
        }

        /// <summary>
        /// The custom id must fit the 20 bits above the 4-bit enable field. Example: enabled with
        /// customId 18 gives 18 &lt;&lt; 4 = 288, then | 1 = 289 (0x121).
        /// </summary>
        private long GetEnabledAndCustomIdWord(bool enabled, int customId, string eventName)
        {
            if (customId < 0 || customId > 0xFFFFF)
            {
                string message = String.Format("Cannot write TuneAlert Event '{0}'. Custom Id is {1}, but must be between {2} and {3}", eventName, customId, 0, 0xFFFFF);
                throw new InvalidOperationException(message);
            }

            int enabledBit = enabled ? 1 : 0;
            int customIdHigh20Bits = customId << 4;

            return enabledBit | customIdHigh20Bits;
        }

        private IEnumerable<long> GetNoteSubmitWordsFromNotesGroup(PropertyGroup notesGroup, bool injectAtInput, PointCollection inputCal, PointCollection outputCal, string eventName)
        {
            var words = new List<long>();

            // Notes are addressed by their position as a string, "0" up to Count−1, so the order
            // of words follows note index.
            int numberOfNotes = notesGroup.Count();
            for (int i = 0; i < numberOfNotes; ++i)
            {
                // If the note is empty, write 4 words of zeros
                var note = notesGroup[i.ToString()];
                if (IsEmptyNote(note))
                {
                    // Four zero words keep each note slot the same size, so later notes stay at
                    // their fixed offsets.
                    words.AddRange(new long[4]);
                }
                else
                {
                    decimal level = note[PropertyItemIds.TuneAlerts.TuneAlertsNotePropertyItemIds.Level_dB].GetDecimal();
                    decimal frequency = note[PropertyItemIds.TuneAlerts.TuneAlertsNotePropertyItemIds.Frequency_Hz].GetDecimal();
                    decimal duration = note[PropertyItemIds.TuneAlerts.TuneAlertsNotePropertyItemIds.Duration_ms].GetDecimal();

                    // Only non-empty notes are validated; a note with any field set must pass all
                    // three range checks.
                    ValidateNoteParameters(level, frequency, duration, eventName, i);

                    words.Add(GetLevelWord(level, frequency, injectAtInput, inputCal, outputCal));
                    words.AddRange(GetCoefficientWords(frequency));
                    words.Add(GetDurationWord(duration));
                }
            }

            return words;
        }

        private void ValidateNoteParameters(decimal level, decimal frequency, decimal duration, string eventName, int noteIndex)
        {
            var namespaceString = "TuneAlerts " + eventName + " note " + noteIndex;
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(namespaceString + " level", "dB", level, 0, 150);
            // The upper frequency limit is 7/8 of half the sample rate, rounded; for example a
            // 16000 Hz rate allows at most 7000 Hz.
            decimal nyquistFrequency = CommonMath.StandardRound(SampleRate / 2 * 7 / 8, 0);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(namespaceString + " frequency", "Hz", frequency, 50, nyquistFrequency);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(namespaceString + " duration", "ms", duration, 10, 10000);
        }

        private long GetLevelWord(decimal level, decimal frequency, bool injectAtInput, PointCollection inputCal, PointCollection outputCal)
        {
            // Input calibration is added and output calibration subtracted, and dividing by 20
            // turns the dB result into a power of ten for the next line.
            decimal dbfsGain = injectAtInput
                ? (level + inputCal.GetInterpolatedYValueAt(frequency)) / 20
                : (level - outputCal.GetInterpolatedYValueAt(frequency)) / 20;

            // Scales by 2^23 and clips to 0..8388607. Example: level minus output calibration of
            // −20 dB gives dbfsGain −1, and 8388608 × 0.1 = 838860.8 rounds to 838861. Any result
            // at or above 0 dB clips to 8388607.
            return (int)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(8388608d * Math.Pow(10, (double)dbfsGain)), 0, 8388607);
        }

        private IEnumerable<long> GetCoefficientWords(decimal frequency)
        {
            var formatType = new FixedPointType(true, 0, 23);
            // Cosine and sine of the per-sample phase step 2πf/fs; for example 1000 Hz at 16000 Hz
            // gives π/8, about 0.924 and 0.383.
            var coefficient1 = Math.Cos(2 * Math.PI * (double)frequency / (double)SampleRate);
            var coefficient2 = Math.Sin(2 * Math.PI * (double)frequency / (double)SampleRate);

            int coefficient1Clipped = (int)formatType.DecimalToFixedPointClipped((decimal)coefficient1);
            int coefficient2Clipped = (int)formatType.DecimalToFixedPointClipped((decimal)coefficient2);

            return new long[] { RoundTowardsZero(coefficient1Clipped), RoundTowardsZero(coefficient2Clipped) };
        }

        /// <summary>
        /// Converts milliseconds to samples and divides by NumFftBins; for example 100 ms at 16000
        /// Hz with 64 bins gives 1600 / 64 = 25, clipped to 0..8388607.
        /// </summary>
        private long GetDurationWord(decimal duration)
        {
            return (int)CommonMath.ClipToLimits(CommonMath.StandardRound(duration / 1000 * SampleRate / NumFftBins, 0), 0, 8388607);
        }

        /// <summary>
        /// Clears the low 8 bits and any bits above 23. Values above 8388607 first get 255 added,
        /// so 0x800001 becomes 0x800100, while 0x7FFFFF truncates to 0x7FFF00. Read as 24-bit two's
        /// complement, this moves both toward zero.
        /// </summary>
        private static int RoundTowardsZero(int unroundedCoefficient)
        {
            if (unroundedCoefficient > 8388607)
            {
                unroundedCoefficient += 255;
            }

            return unroundedCoefficient & 0xFFFF00;
        }

        /// <summary>
        /// All three fields must be zero to count as empty; a note with only duration zero is not
        /// empty and fails the 10 ms minimum.
        /// </summary>
        private static bool IsEmptyNote(PropertyItem noteGroup)
        {
            return noteGroup[PropertyItemIds.TuneAlerts.TuneAlertsNotePropertyItemIds.Level_dB].GetDecimal() == 0 &&
                   noteGroup[PropertyItemIds.TuneAlerts.TuneAlertsNotePropertyItemIds.Frequency_Hz].GetDecimal() == 0 &&
                   noteGroup[PropertyItemIds.TuneAlerts.TuneAlertsNotePropertyItemIds.Duration_ms].GetDecimal() == 0;
        }
    }
}
