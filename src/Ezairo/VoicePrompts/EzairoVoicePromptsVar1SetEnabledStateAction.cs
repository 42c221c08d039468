/*
 * Changes the enabled flag of one written event by a read-modify-write of its header. DoAction
 * resolves the chosen event to an id and rejects it unless its bit is set in the written-events
 * mask. It then takes the desired state from the Enabled property on the device object, reads
 * sixteen header words, replaces bit 0 of word 0, and sends all sixteen back with the
 * write-first-block command. The caller must set Enabled on the event's property group before
 * running the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsVar1SetEnabledStateAction : EulearAction
    {
        public EzairoVoicePromptsVar1SetEnabledStateAction(EzairoVoicePromptsEventsInfo eventsInfo)
        {
            EventsInfo = eventsInfo;
        }

        public EzairoVoicePromptsEventsInfo EventsInfo { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;

            // Read from Eulear
            var eventNameToSetEnabledState = eulearActionParams.DeviceToActOn.Actions[VoicePromptsSetEnabledStateActionIds.Action][VoicePromptsSetEnabledStateActionIds.EventNameToSetEnabledState].AsChoice();
            var eventName = eventNameToSetEnabledState.Value.ChoiceIdentifier;
            var eventId = EventsInfo.EventIdFromEventName(eventName);

            // Check if the event has been written before we try to write its enabled state
            var voicePromptsInfoReader = new EzairoVoicePromptsVar1InfoReader();
            var voicePromptsInfo = voicePromptsInfoReader.ReadVoicePromptsInfo(eulearActionParams);
            // The check comes before any header access, so an unwritten event leaves the device
            // untouched.
            if (!voicePromptsInfo.IsEventIdWritten(eventId))
            {
                throw new InvalidOperationException(
                    $"Cannot set enabled state for VoicePrompts Event '{eventName}'. Set enabled state can only be performed on Events that have been written");
            }

            var eventPropertyItem = eulearActionParams.DeviceToActOn.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule][eventName];
            // The new state comes from the device object's properties, not from the action group,
            // which carries only the event choice.
            var newEnabledState = eventPropertyItem[VoicePromptsPropertyItemIds.Enabled].AsBool();

            // Read header
            var readHeaderCommand = EzairoVoicePromptsCommandCalculator.GetReadPromptHeaderCommand(eventId);
            // All sixteen words are read so that the write below resends the rest of the header
            // unchanged.
            var readWords = connectionAgent.ReadData(readHeaderCommand, 16).ToList();

            // Update word 0 with new enabled state preserving volume word from headers
            var word0 = (int)readWords[0];
            // Clears bit 0 while keeping bits 1 to 23, including the volume field; bits 24 and up
            // are dropped. For example, disabling 0x1ED gives 0x1EC.
            word0 &= 0xFFFFFE;
            word0 |= newEnabledState ? 0x1 : 0x0;
            readWords[0] = word0;

            // Write back full header
            var writeFirstBlockCommand = EzairoVoicePromptsCommandCalculator.GetWriteFirstBlockCommand(eventId);
            // Word 0 is the only word altered; the other fifteen go back exactly as read.
            connectionAgent.SendData(writeFirstBlockCommand, readWords);

            return EmptyActionResult;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            var children = new[] { EventsInfo.CreateEventChoicePropertyItem(VoicePromptsSetEnabledStateActionIds.EventNameToSetEnabledState) };

            return new PropertyGroup(VoicePromptsSetEnabledStateActionIds.Action, children);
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
