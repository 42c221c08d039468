/*
 * Writes one tune alert event from the device properties to the device. DoAction reads the event's
 * enabled flag, custom id and note groups, then builds a header word followed by three words per
 * note: level, coefficient and duration. SubmitTuneAlertWords splits these into indexed batches
 * sent with the event's write command. Level words use the device's calibration module and the
 * channel compensation fixed at construction from the bin count, with the same 2^19 scaling as the
 * program config beep level. The other note words use the FftBins sample rate, and the header
 * layout is the one the read-header action decodes.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.TuneAlerts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using Utilities;
    using Utilities.WordRepacker;
    using PropertyItems.PropertyItemIds.Framework;
    using PropertyItems.PropertyItemIds.TuneAlerts;

    internal class WolverineTuneAlertsWriteAction : EulearAction
    {
        public WolverineTuneAlertsWriteAction(TuneAlertsEventsInfo eventsInfo, FftBins fftBins)
        {
            EventsInfo = eventsInfo;
            FftBins = fftBins;
            ChannelCompensation = WolverineCommonMethods.GetChannelCompensation(fftBins.NumberOfBins);
        }

        public TuneAlertsEventsInfo EventsInfo { get; private set; }

        public FftBins FftBins { get; private set; }

        private int ChannelCompensation { get; set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var selectedEventName = eulearActionParams.PropertyToActOn[TuneAlertsWriteActionIds.EventNameToWrite].AsChoice().Value.ChoiceIdentifier;
            var eventsGroup = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.GlobalModules][TuneAlertsPropertyItemIds.TuneAlertsModule];
            var selectedEvent = eventsGroup[selectedEventName];

            var enabled = selectedEvent[TuneAlertsPropertyItemIds.Enabled].AsBool();
            var customId = (int)selectedEvent[TuneAlertsPropertyItemIds.CustomId].GetDecimal();
            var notesGroup = (PropertyGroup)selectedEvent[TuneAlertsPropertyItemIds.Notes];

            var calibration = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.CalibrationModule];

            var headerWord = enabled ? 0b0001 : 0b0000;
            // The custom id is masked to 16 bits and shifted above the four enable bits, so id
            // 4660 with enabled set gives 0x12341.
            headerWord = headerWord | ((customId & 0xFFFF) << 4);
            var noteSubmitWords = GetNoteSubmitWordsFromNotesGroup(notesGroup, calibration);
            
            var allSubmitWords = new long[] { headerWord }.Concat(noteSubmitWords);

            SubmitTuneAlertWords(allSubmitWords, selectedEventName, eulearActionParams);

            return EmptyActionResult;    
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var propertyItems = new[]
            {
                EventsInfo.CreateEventChoicePropertyItem(TuneAlertsWriteActionIds.EventNameToWrite)
            };

            return new PropertyGroup(TuneAlertsWriteActionIds.Action, propertyItems);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private IEnumerable<long> GetNoteSubmitWordsFromNotesGroup(PropertyGroup notesGroup, PropertyItem calibration)
        {
            var noteSubmitWords = new List<long>();
            var countOfNotes = notesGroup.Count();

            for (int i = 0; i < countOfNotes; i++)
            {
                // Notes are looked up by their position as a string key, "0", "1" and so on, up to
                // the group's count.
                var currentNote = notesGroup[i.ToString()];

                if (IsEmptyNote(currentNote))
                {
                    // An all-zero note is still sent as three zero words, so every note takes
                    // exactly three words.
                    noteSubmitWords.AddRange(new long[] { 0, 0, 0 });
                }
                else
                {
                    noteSubmitWords.Add(GetLevelWord(currentNote, calibration));
                    noteSubmitWords.Add(GetCoefficientWord(currentNote));
                    noteSubmitWords.Add(GetDurationWord(currentNote));
                }
            }

            return noteSubmitWords;
        }

        private long GetLevelWord(PropertyItem note, PropertyItem calibration)
        {
            decimal level = note[TuneAlertsNotePropertyItemIds.Level_dB].GetDecimal();
            decimal freq = note[TuneAlertsNotePropertyItemIds.Frequency_Hz].GetDecimal();

            // A new interpreter is built for every note, with zero-filled gain adjustments as in
            // the program config calculator.
            var zeroGainAdjusts = new decimal[FftBins.NumberOfBins];
    
            CalibrationInterpreterScheme1 calibrationInterpreter = new CalibrationInterpreterScheme1(calibration, zeroGainAdjusts, FftBins);
            var calPointsAtFrequency = calibrationInterpreter.TotalOutputCalPoints.GetInterpolatedYValueAt(freq);
            var target = (level + calPointsAtFrequency) / 3.01M;

            // This is the same curve as the beep level, computed in double: the word is 524288
            // when target - compensation + 1 is 0. The result is then clipped to 0..524287, which
            // keeps it within 19 bits.
            return (int)((decimal)(524288 * Math.Pow(2, (((double)target - ChannelCompensation + 1) / 2))).StandardRound()).ClipToLimits(0, 524287);            
        }

        private long GetCoefficientWord(PropertyItem note)
        {
            double freq = (double)note[TuneAlertsNotePropertyItemIds.Frequency_Hz].GetDecimal();
            double sampleRate = (double)this.FftBins.SampleRateHz;

            // The scale is sixteen times that of the beep frequency word, so a frequency at a
            // quarter of the sample rate gives -262144.
            var result = (-131072.0 * (2.0 - 2.0 * Math.Cos((2.0 * Math.PI) * freq / sampleRate))).StandardRound();
            // The clip bounds are the 20-bit words with the top bit set, from 0x80000 to 0xFFFFF.
            return (int)((decimal)(int)FixedPointType.S19F0.DecimalToFixedPoint((decimal)result)).ClipToLimits(0b10000000000000000000, 0b11111111111111111111);
        }

        private long GetDurationWord(PropertyItem note)
        {
            double duration_ms = (double)note[TuneAlertsNotePropertyItemIds.Duration_ms].GetDecimal();
            double sampleRate = (double)this.FftBins.SampleRateHz;
            
            // This converts the duration to samples, so 100 ms at a 16000 Hz rate gives 1600. The
            // result is clipped to 0..524287.
            return (int)((decimal)(duration_ms / 1000.0 * sampleRate).StandardRound()).ClipToLimits(0, 524287);
        }

        private void SubmitTuneAlertWords(IEnumerable<long> tuneAlertSubmitWords, string eventName, EulearActionParams actionParams)
        {
            // Words are cut into groups of 11, and each group is prefixed with its zero-based
            // batch index.
            var groupedWords = tuneAlertSubmitWords.Batch(11)
                .Select((x, i) => new long[] { i }.Concat(x));

            var commandId = WolverineTuneAlertsCommandCalculator.GetWriteCommandForEventId(EventsInfo.EventIdFromEventName(eventName));
            foreach (var submitGroup in groupedWords)
            {
                // Each packet is padded with zeros or truncated to 12 words. A header plus four
                // notes (13 words) is sent as [0, w0..w10] and then [1, w11, w12, nine zeros].
                var submitBytes = Word20BitToBytes.Pack(submitGroup.PadOrTruncate(12, 0));
                actionParams.ConnectionAgent.SendData(commandId, submitBytes);
            }
        }

        private static bool IsEmptyNote(PropertyItem noteGroup)
        {
            var noteLevel = noteGroup[TuneAlertsNotePropertyItemIds.Level_dB].GetDecimal();
            var noteFrequency = noteGroup[TuneAlertsNotePropertyItemIds.Frequency_Hz].GetDecimal();
            var noteDuration = noteGroup[TuneAlertsNotePropertyItemIds.Duration_ms].GetDecimal();

            // A note counts as empty only when its level, frequency and duration are all exactly
            // zero.
            return noteLevel == 0 && noteFrequency == 0 && noteDuration == 0;
        }
    }
}
