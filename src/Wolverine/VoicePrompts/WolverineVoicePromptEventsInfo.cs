/*
 * Builds the voice-prompt module's property tree. The top-level voice-prompts group holds one
 * child group for each name in the inherited EventNames, and each child has three items: an
 * enabled choice that defaults to true, a custom id and a volume in dB. The name-to-id map is only
 * handed to the base constructor.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptEventsInfo : EventsInfo
    {
        public WolverineVoicePromptEventsInfo(Dictionary<string, int> eventNameToIdMap)
            : base(eventNameToIdMap)
        {
        }

        public PropertyGroup CreateModulePropertyItems()
        {
            var propertyItems = CreateEventPropertyGroups(EventNames).Cast<PropertyItem>();
            return new PropertyGroup(VoicePromptsPropertyItemIds.VoicePromptsModule, propertyItems);
        }

        private static IEnumerable<PropertyGroup> CreateEventPropertyGroups(IEnumerable<string> eventIds)
        {
            return eventIds.Select(CreateEventPropertyGroup);
        }

        private static PropertyGroup CreateEventPropertyGroup(string eventId)
        {
            // A new array and new items are built on every call, so no two event groups share item
            // instances.
            var propertyItems = new PropertyItem []
            {
                new ChoicePropertyItem(VoicePromptsPropertyItemIds.Enabled, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.True),
                new NumericPropertyItem(VoicePromptsPropertyItemIds.CustomId),
                new NumericPropertyItem(VoicePromptsPropertyItemIds.Volume_dB)
            };
            return new PropertyGroup(eventId, propertyItems);
        }
    }
}
