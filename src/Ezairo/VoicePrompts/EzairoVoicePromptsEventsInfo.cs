/*
 * Builds the voice-prompts module property tree from the event names held by the EventsInfo base
 * class. Each event becomes a group of three items: an enabled flag defaulting to true, and
 * numeric custom-id and volume items with no initial value. A module-level InjectAtInput boolean
 * follows, defaulting to false.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using VoicePromptsPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsEventsInfo : EventsInfo
    {
        /// <summary>
        /// The name-to-id map goes to EventsInfo. This class reads only EventNames from it.
        /// </summary>
        public EzairoVoicePromptsEventsInfo(Dictionary<string, int> eventNameToIdMap) : base(eventNameToIdMap)
        {
            
        }

        public PropertyGroup CreateModulePropertyItems()
        {
            // Despite the variable name, these are event names, and each becomes the id of its own
            // group.
            IEnumerable<string> eventIds = EventNames;

            List<PropertyItem> modulePropertyGroups = new List<PropertyItem>();
            // Event groups come first, in EventNames order, followed by the InjectAtInput item.
            // The lazy Select is enumerated once here by AddRange.
            modulePropertyGroups.AddRange(CreateEventPropertyGroups(eventIds));
            modulePropertyGroups.Add(new ChoicePropertyItem(VoicePromptsPropertyItemIds.InjectAtInput,
                BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.False));
            
            return new PropertyGroup(VoicePromptsPropertyItemIds.VoicePromptsModule, modulePropertyGroups);
        }

        private static IEnumerable<PropertyItem> CreateEventPropertyGroups(IEnumerable<string> eventIds)
        {
            return eventIds.Select(CreateEventPropertyGroup);
        }

        private static PropertyItem CreateEventPropertyGroup(string eventId)
        {
            PropertyItem[] programEventSubItems =
            {
                new ChoicePropertyItem(VoicePromptsPropertyItemIds.Enabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.True),
                new NumericPropertyItem(VoicePromptsPropertyItemIds.CustomId),
                new NumericPropertyItem(VoicePromptsPropertyItemIds.Volume_dB)
            };

            return new PropertyGroup(eventId, programEventSubItems);
        }
    }
}
