/*
 * Plays the stored prompt for one event chosen by the caller. DoAction reads the selected choice
 * from the action's own property group, maps the event name to its numeric id through the shared
 * EzairoVoicePromptsEventsInfo, and sends the play command with an empty data array.
 * CreateActionDefinition builds the group with that single event choice, and DoAction later reads
 * it back.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsVar1PlayAction : EulearAction
    {
        public EzairoVoicePromptsVar1PlayAction(EzairoVoicePromptsEventsInfo eventsInfo)
        {
            EventsInfo = eventsInfo;
        }

        public EzairoVoicePromptsEventsInfo EventsInfo { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Read from Device
            var choice = eulearActionParams.DeviceToActOn.Actions[VoicePromptsPlayActionIds.Action][VoicePromptsPlayActionIds.EventNameToPlay].AsChoice();
            // The choice identifier is the event name offered by CreateEventChoicePropertyItem, so
            // it resolves against the same table.
            var eventName = choice.Value.ChoiceIdentifier;

            // Get play prompt command
            var command = EzairoVoicePromptsCommandCalculator.GetPlayPromptCommand(EventsInfo.EventIdFromEventName(eventName));

            // Send data to Device
            eulearActionParams.ConnectionAgent.SendData(command, new long[0]);

            // Return action done
            return EmptyActionResult;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            // This child id must match the one DoAction indexes, so renaming one requires renaming
            // the other.
            var children = new[] { EventsInfo.CreateEventChoicePropertyItem(VoicePromptsPlayActionIds.EventNameToPlay) };

            return new PropertyGroup(VoicePromptsPlayActionIds.Action, children);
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
