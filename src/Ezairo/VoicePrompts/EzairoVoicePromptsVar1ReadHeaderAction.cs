/*
 * Reads the stored header of one written event and copies its enabled flag, volume and custom id
 * into that event's group under the device's voice prompts properties. DoAction first checks the
 * written-events mask through EzairoVoicePromptsVar1InfoReader, then issues a header read for four
 * words. SetDataIntoProperties decodes words 0 and 3. Nothing is returned: the results land on the
 * device object, where the set-enabled and set-volume actions later read the values they write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsVar1ReadHeaderAction : EulearAction
    {
        public EzairoVoicePromptsVar1ReadHeaderAction(EzairoVoicePromptsEventsInfo eventsInfo)
        {
            EventsInfo = eventsInfo;
        }

        public EzairoVoicePromptsEventsInfo EventsInfo { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var choice = eulearActionParams.DeviceToActOn.Actions[VoicePromptsReadHeaderActionIds.Action][VoicePromptsReadHeaderActionIds.EventNameToRead].AsChoice();
            var eventName = choice.Value.ChoiceIdentifier;
            var eventId = EventsInfo.EventIdFromEventName(eventName);

            // Check if the event has been written before we try to read its header
            var voicePromptsInfoReader = new EzairoVoicePromptsVar1InfoReader();
            var voicePromptsInfo = voicePromptsInfoReader.ReadVoicePromptsInfo(eulearActionParams);
            // Unwritten events are rejected before the header read, so no header command is ever
            // sent for them.
            if (!voicePromptsInfo.IsEventIdWritten(eventId))
            {
                throw new InvalidOperationException(
                    $"Cannot read header for VoicePrompts Event '{eventName}'. Read header can only be performed on Events that have been written");
            }

            // Read from Device
            var readHeaderCommand = EzairoVoicePromptsCommandCalculator.GetReadPromptHeaderCommand(eventId);
            // Only four header words are requested because words 0 and 3 are the only ones
            // decoded.
            var readWords = eulearActionParams.ConnectionAgent.ReadData(readHeaderCommand, 4);

            // Set data into properties
            var device = eulearActionParams.DeviceToActOn;
            var voicePromptEvent = device.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule][eventName];
            SetDataIntoProperties(readWords, voicePromptEvent);

            return EmptyActionResult;
        }

        private static void SetDataIntoProperties(IEnumerable<long> readWords, PropertyItem voicePromptEvent)
        {
            // Word 0 holds the enabled flag in bit 0 and the volume in bits 1 to 8. For word 0 =
            // 0x1ED, enabled is true and the volume field is (0x1ED >> 1) & 0xFF = 0xF6, which is
            // passed to FixedPointToDecimal.
            var readWordsList = readWords.ToList();
            // This signed fixed-point type turns the 8-bit volume field into a decimal.
            var volFixedPointType = new FixedPointType(true, 7, 0);

            // Populate Enabled
            bool enabled = (readWordsList[0] & 0x1) != 0;

            // Populate CustomId
            var customId = readWordsList[3];

            // Populate Volume
            var volume = volFixedPointType.FixedPointToDecimal((readWordsList[0] >> 1) & 0xFF);

            // The three decoded values replace whatever the event group held before.
            voicePromptEvent[VoicePromptsPropertyItemIds.Enabled].SetBool(enabled);
            voicePromptEvent[VoicePromptsPropertyItemIds.Volume_dB].SetDecimal(volume);
            // Word 3 is stored as the custom id with no masking.
            voicePromptEvent[VoicePromptsPropertyItemIds.CustomId].SetDecimal(customId);
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            var children = new[] { EventsInfo.CreateEventChoicePropertyItem(VoicePromptsReadHeaderActionIds.EventNameToRead) };

            return new PropertyGroup(VoicePromptsReadHeaderActionIds.Action, children);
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
