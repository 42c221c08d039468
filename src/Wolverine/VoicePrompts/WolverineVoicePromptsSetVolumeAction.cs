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

            // The volume comes from the device's Volume_dB property, not from the action input.
            var eventNameToSetEnabledState = eulearActionParams.PropertyToActOn[VoicePromptsSetVolumeActionIds.EventNameToSetVolume].AsChoice().Value.ChoiceIdentifier;
            var eventIdToSetEnabledState = VoicePromptEventsInfo.EventIdFromEventName(eventNameToSetEnabledState);

            var volume =
                eulearActionParams.DeviceToActOn.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule][
                    eventNameToSetEnabledState][VoicePromptsPropertyItemIds.Volume_dB].AsNumeric().Value;

            // Read-modify-write: only word 2, the volume, is replaced. All other words read from
            // the first block are written back unchanged.
            int readCommandCode = commandStrategy.GetReadFirstBlockCommand(eventIdToSetEnabledState);
            var responseWords = eulearActionParams.ConnectionAgent.ReadData(readCommandCode, 30);
            var bytes = Word20BitToBytes.Unpack(responseWords).ToList();
            bytes[2] = VolumeCalculator.VolumeToDspFormat(volume);
            var words = Word20BitToBytes.Pack(bytes);

            var writeCommandCode = commandStrategy.GetWriteFirstBlockCommand(eventIdToSetEnabledState);
            eulearActionParams.ConnectionAgent.SendData(writeCommandCode, words);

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
