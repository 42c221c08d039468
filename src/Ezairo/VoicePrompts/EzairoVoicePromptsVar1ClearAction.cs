/*
 * Clears the stored prompt for one event chosen by the caller. DoAction reads the selected choice
 * from the action's own property group, turns its name into a numeric event id through the shared
 * EzairoVoicePromptsEventsInfo, and sends the clear command with an empty data array.
 * CreateActionDefinition builds that group with a single event choice, which is what DoAction
 * reads back.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsVar1ClearAction : EulearAction
    {
        public EzairoVoicePromptsVar1ClearAction(EzairoVoicePromptsEventsInfo eventsInfo)
        {
            EventsInfo = eventsInfo;
        }

        public EzairoVoicePromptsEventsInfo EventsInfo { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Read from Device
            var choice = eulearActionParams.DeviceToActOn.Actions[VoicePromptsClearActionIds.Action][VoicePromptsClearActionIds.EventNameToClear].AsChoice();
            // The choice identifier is the event name as offered by CreateEventChoicePropertyItem,
            // so it resolves against the same table.
            var eventName = choice.Value.ChoiceIdentifier;

            // Get prompt command
            var command = EzairoVoicePromptsCommandCalculator.GetClearPromptCommand(EventsInfo.EventIdFromEventName(eventName));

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
            var children = new[] { EventsInfo.CreateEventChoicePropertyItem(VoicePromptsClearActionIds.EventNameToClear) };

            return new PropertyGroup(VoicePromptsClearActionIds.Action, children);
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
