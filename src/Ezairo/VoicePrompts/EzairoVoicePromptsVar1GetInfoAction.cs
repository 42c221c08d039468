/*
 * Reports what the device holds for voice prompts. It reads the info words once, then walks every
 * event name known to EzairoVoicePromptsEventsInfo and keeps those whose id bit is set in the
 * written-events mask. Results are returned as output items rather than stored on the device
 * object: the sample capacity, the written-event limit, and a group listing the written events.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsVar1GetInfoAction : EulearAction
    {
        public EzairoVoicePromptsVar1GetInfoAction(EzairoVoicePromptsEventsInfo eventsInfo)
        {
            EventsInfo = eventsInfo;
        }

        public EzairoVoicePromptsEventsInfo EventsInfo { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var voicePromptsInfoReader = new EzairoVoicePromptsVar1InfoReader();
            var voicePromptsInfo = voicePromptsInfoReader.ReadVoicePromptsInfo(eulearActionParams);

            var writtenEvents = EventsInfo.EventNames;
            var writtenEventsProperties = new List<PropertyItem>();
            // Each event is tested against the same mask, so the loop makes no further device
            // reads. For example, an event with id 1 is listed only when bit 1 of the mask is set.
            foreach (var eventName in writtenEvents)
            {
                var eventId = EventsInfo.EventIdFromEventName(eventName);
                if (voicePromptsInfo.IsEventIdWritten(eventId))
                {
                    // Each written event appears as an empty group named after it, so only its
                    // presence carries meaning.
                    writtenEventsProperties.Add(new PropertyGroup(eventName));
                }
            }

            // MaxNumberOfSamples is derived from the prompt byte length after the reader removes
            // metadata, not from the raw device word.
            return new List<PropertyItem>
            {
                new NumericPropertyItem(VoicePromptsGetInfoActionIds.Out.MaxNumberOfSamples) { Value = voicePromptsInfo.GetMaxNumberOfSamples() },
                new NumericPropertyItem(VoicePromptsGetInfoActionIds.Out.MaxNumberOfWrittenEvents) { Value = voicePromptsInfo.GetMaxNumberOfWrittenEvents() },
                new PropertyGroup(VoicePromptsGetInfoActionIds.Out.WrittenEvents, writtenEventsProperties)
            };
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(VoicePromptsGetInfoActionIds.Action);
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
    }
}
