/*
 * Plays one voice-prompt event on the device. The action definition offers the shared event
 * choice, and DoAction maps the chosen name to its numeric id and sends it with the play-prompt
 * command. Nothing is read back, so the result is always empty.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptsPlayAction : EulearAction
    {
        public WolverineVoicePromptsPlayAction(WolverineVoicePromptEventsInfo voicePromptEventsInfo)
        {
            VoicePromptEventsInfo = voicePromptEventsInfo;
        }

        public WolverineVoicePromptEventsInfo VoicePromptEventsInfo { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // ChoiceIdentifier is the event name. EventIdFromEventName turns it into the id
            // assigned in the module definition: 0 for the low-battery warning, program index + 1
            // otherwise.
            var eventNameToPlay = eulearActionParams.PropertyToActOn[VoicePromptsPlayActionIds.EventNameToPlay].AsChoice().Value.ChoiceIdentifier;
            var eventIdToPlay = VoicePromptEventsInfo.EventIdFromEventName(eventNameToPlay);

            int commandCode = new WolverineVoicePromptsCommandCalculator().GetPlayPromptCommand();
            // The payload is a single 20-bit word holding the event id, packed into bytes for
            // SendData.
            var words = Word20BitToBytes.Pack(new long[] { eventIdToPlay });
            eulearActionParams.ConnectionAgent.SendData(commandCode, words);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var eventChoiceProperty = VoicePromptEventsInfo.CreateEventChoicePropertyItem(VoicePromptsPlayActionIds.EventNameToPlay);

            return new PropertyGroup(VoicePromptsPlayActionIds.Action, new[] { eventChoiceProperty });
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
