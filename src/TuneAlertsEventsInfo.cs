/*
 * Builds the property tree that describes tune alerts. There is one group per event name taken
 * from the base EventsInfo, each with an enabled choice, a custom id and a fixed number of note
 * slots. All of these sit under a single module group. An optional boolean choice for injecting at
 * the input is appended after the event groups.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    internal class TuneAlertsEventsInfo : EventsInfo
    {
        public TuneAlertsEventsInfo(Dictionary<string, int> eventNameToEventIdMap)
            : base(eventNameToEventIdMap)
        {
        }

        public PropertyGroup CreateModuleProperties(int notesPerTune, bool includeInputInject = false)
        {
            // ToList yields a mutable list, so the inject choice can be appended after the event
            // groups.
            var tunesEvents = EventNames.Select(x => CreateTuneAlertEventGroup(x, notesPerTune)).ToList<PropertyItem>();
            if (includeInputInject)
            {
                // The inject choice defaults to False.
                tunesEvents.Add(new ChoicePropertyItem(TuneAlertsPropertyItemIds.InjectAtInput, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False));
            }

            return new PropertyGroup(TuneAlertsPropertyItemIds.TuneAlertsModule, tunesEvents);
        }

        private static PropertyGroup CreateTuneAlertEventGroup(string eventName, int maxNotes)
        {
            // Each note slot is a group named by its zero-based index; e.g. maxNotes 3 gives
            // groups "0", "1" and "2", each holding level, frequency and duration items.
            var notesTemplatePropertyItem = Enumerable.Range(0, maxNotes)
                .Select(unused => CreateNotePropertyItems())
                .Select((notes, i) => new PropertyGroup(i.ToString(), notes))
                .Cast<PropertyItem>();

            // Events start enabled, because the Enabled choice defaults to True.
            var properties = new PropertyItem[]
            {
                new ChoicePropertyItem(TuneAlertsPropertyItemIds.Enabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.True),
                new NumericPropertyItem(TuneAlertsPropertyItemIds.CustomId),
                new PropertyGroup(TuneAlertsPropertyItemIds.Notes, notesTemplatePropertyItem)
            };

            return new PropertyGroup(eventName, properties);
        }

        private static IEnumerable<PropertyItem> CreateNotePropertyItems()
        {
            // Returns a fresh array on every call, so each note slot gets its own item instances.
            return new PropertyItem[]
            {
                new NumericPropertyItem(TuneAlertsNotePropertyItemIds.Level_dB),
                new NumericPropertyItem(TuneAlertsNotePropertyItemIds.Frequency_Hz),
                new NumericPropertyItem(TuneAlertsNotePropertyItemIds.Duration_ms)
            };
        }
    }
}
