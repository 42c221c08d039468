/*
 * Changes only the volume of one event's stored prompt by a read-modify-write of its first block.
 * It reads the block, unpacks it into 20-bit words, replaces word 2 with the DSP-format volume and
 * writes the block back with the write-first-block command. The enabled flag, block count, custom
 * id and sample words in that block keep the values the device returned. The conversion uses the
 * calculator chosen for the module version, matching the read-header and write actions.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptsSetVolumeAction : EulearAction
    {
        public WolverineVoicePromptsSetVolumeAction(WolverineVoicePromptEventsInfo voicePromptEventsInfo, WolverineVoicePromptsVolumeCalculator volumeCalculator)
        {
            VoicePromptEventsInfo = voicePromptEventsInfo;
            VolumeCalculator = volumeCalculator;
        }

        public WolverineVoicePromptsVolumeCalculator VolumeCalculator { get; private set; }
        public WolverineVoicePromptEventsInfo VoicePromptEventsInfo { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var commandStrategy = new WolverineVoicePromptsCommandCalculator();

            var eventNameToSetVolume = eulearActionParams.PropertyToActOn[VoicePromptsSetVolumeActionIds.EventNameToSetVolume].AsChoice().Value.ChoiceIdentifier;
            var eventIdToSetVolume = VoicePromptEventsInfo.EventIdFromEventName(eventNameToSetVolume);

            // The dB value comes from the event's Volume_dB property on the device model, which
            // must be set before the action runs.
            var volume =
                eulearActionParams.DeviceToActOn.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule][
                    eventNameToSetVolume][VoicePromptsPropertyItemIds.Volume_dB].AsNumeric().Value;

            int readCommandCode = commandStrategy.GetReadFirstBlockCommand(eventIdToSetVolume);
            var responseBytes = eulearActionParams.ConnectionAgent.ReadData(readCommandCode, WolverineConstants.NumBytesPer20BitWordBlock);
            var headerWords = Word20BitToBytes.Unpack(responseBytes).ToList();
            // Word 2 holds the volume. With the first calculator, for example, 0 dB becomes
            // 524288, capped to 524287.
            headerWords[2] = VolumeCalculator.VolumeToDspFormat(volume);
            var headerBytes = Word20BitToBytes.Pack(headerWords);

            var writeCommandCode = commandStrategy.GetWriteFirstBlockCommand(eventIdToSetVolume);
            eulearActionParams.ConnectionAgent.SendData(writeCommandCode, headerBytes);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var eventChoiceProperty = VoicePromptEventsInfo.CreateEventChoicePropertyItem(VoicePromptsSetVolumeActionIds.EventNameToSetVolume);

            return new PropertyGroup(VoicePromptsSetVolumeActionIds.Action, new[] { eventChoiceProperty });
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
