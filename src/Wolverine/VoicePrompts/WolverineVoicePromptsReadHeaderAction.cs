/*
 * Reads the first block of one event's stored prompt from the device and copies its header into
 * that event's properties on the device model. The layout matches what the write action stores:
 * word 0 is the enabled flag, word 1 the block count, word 2 the volume in DSP format, and word 3
 * the custom id. Word 1 is ignored here. Volume goes through the same calculator the write action
 * uses, so a written dB value reads back as the calculator's whole-dB rounding of it.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptsReadHeaderAction : EulearAction
    {
        public WolverineVoicePromptsReadHeaderAction(WolverineVoicePromptEventsInfo voicePromptEventsInfo, WolverineVoicePromptsVolumeCalculator volumeCalculator)
        {
            VoicePromptEventsInfo = voicePromptEventsInfo;
            VolumeCalculator = volumeCalculator;
        }

        public WolverineVoicePromptsVolumeCalculator VolumeCalculator { get; private set; }
        public WolverineVoicePromptEventsInfo VoicePromptEventsInfo { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var eventId = EventIdFrom(eulearActionParams.PropertyToActOn);
            int commandCode = new WolverineVoicePromptsCommandCalculator().GetReadFirstBlockCommand(eventId);
            // The response is unpacked from bytes into 20-bit words before decoding; the variable
            // named bytes holds those words.
            var responseWords = eulearActionParams.ConnectionAgent.ReadData(commandCode, 10);
            var bytes = Word20BitToBytes.Unpack(responseWords);
            HandleReadWords(bytes, eulearActionParams);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var eventChoiceProperty = VoicePromptEventsInfo.CreateEventChoicePropertyItem(VoicePromptsReadHeaderActionIds.EventNameToRead);

            return new PropertyGroup(VoicePromptsReadHeaderActionIds.Action, new[] { eventChoiceProperty });
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static string EventNameFromPropertyToActOn(PropertyItem propertyToActOn)
        {
            var eventName = propertyToActOn[VoicePromptsReadHeaderActionIds.EventNameToRead].AsChoice().Value.ChoiceIdentifier;
            return eventName;
        }

        private int EventIdFrom(PropertyItem propertyToActOn)
        {
            var eventName = EventNameFromPropertyToActOn(propertyToActOn);
            var eventId = VoicePromptEventsInfo.EventIdFromEventName(eventName);
            return eventId;
        }

        private void HandleReadWords(IEnumerable<long> readWords, EulearActionParams eulearActionParams)
        {
            var bytes = readWords.ToList();

            var eventName = EventNameFromPropertyToActOn(eulearActionParams.PropertyToActOn);

            bool enabled;
            decimal volume;
            decimal customId;
            // An all-zero header reads as disabled, with volume and custom id 0. This also keeps a
            // zero volume word away from VolumeFromDspFormat, where Log10 of 0 is negative
            // infinity.
            if (bytes.All(word => word == 0))
            {
                enabled = false;
                volume = default(decimal);
                customId = default(decimal);
            }
            else
            {
                // Any non-zero word 0 counts as enabled. Word 2 goes through the version's
                // calculator, and word 3 is copied unchanged as the custom id.
                enabled = (bytes[0] != 0);
                volume = VolumeCalculator.VolumeFromDspFormat((int)bytes[2]);
                customId = bytes[3];
            }

            // The event property is found by name under the module group. This is the same path
            // the set and write actions read from, so a later write sends back what was read here.
            var eventProperty = eulearActionParams.DeviceToActOn.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule][eventName];
            eventProperty[VoicePromptsPropertyItemIds.Enabled].SetBool(enabled);
            eventProperty[VoicePromptsPropertyItemIds.Volume_dB].SetDecimal(volume);
            eventProperty[VoicePromptsPropertyItemIds.CustomId].SetDecimal(customId);
        }
    }
}
