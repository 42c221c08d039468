/*
 * Changes only the enabled flag of one event's stored prompt by a read-modify-write of its first
 * block. It reads the block, unpacks it into 20-bit words, replaces word 0 with 1 or 0, repacks
 * the words and writes them back with the write-first-block command for the same event id. Block
 * count, volume, custom id and any sample words in that block are preserved as the device returned
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptsSetEnabledStateAction : EulearAction
    {
        public WolverineVoicePromptsSetEnabledStateAction(WolverineVoicePromptEventsInfo voicePromptEventsInfo)
        {
            VoicePromptEventsInfo = voicePromptEventsInfo;
        }

        public WolverineVoicePromptEventsInfo VoicePromptEventsInfo { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var commandStrategy = new WolverineVoicePromptsCommandCalculator();

            var eventNameToSetEnabledState = eulearActionParams.PropertyToActOn[VoicePromptsSetEnabledStateActionIds.EventNameToSetEnabledState].AsChoice().Value.ChoiceIdentifier;
            var eventIdToSetEnabledState = VoicePromptEventsInfo.EventIdFromEventName(eventNameToSetEnabledState);

            // The new state comes from the event's Enabled property on the device model, not from
            // the action's own property. That property must therefore hold the wanted value before
            // the action runs.
            var isEnabled =
                eulearActionParams.DeviceToActOn.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule][
                    eventNameToSetEnabledState][VoicePromptsPropertyItemIds.Enabled].AsBool();

            int readCommandCode = commandStrategy.GetReadFirstBlockCommand(eventIdToSetEnabledState);
            var responseBytes = eulearActionParams.ConnectionAgent.ReadData(readCommandCode, WolverineConstants.NumBytesPer20BitWordBlock);
            var headerWords = Word20BitToBytes.Unpack(responseBytes).ToList();
            // Only the header flag changes. Clearing it leaves the stored sample blocks and the
            // block count untouched.
            headerWords[0] = isEnabled ? 1 : 0;
            var headerBytes = Word20BitToBytes.Pack(headerWords);

            var writeCommandCode = commandStrategy.GetWriteFirstBlockCommand(eventIdToSetEnabledState);
            eulearActionParams.ConnectionAgent.SendData(writeCommandCode, headerBytes);

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var eventChoiceProperty = VoicePromptEventsInfo.CreateEventChoicePropertyItem(VoicePromptsSetEnabledStateActionIds.EventNameToSetEnabledState);

            return new PropertyGroup(VoicePromptsSetEnabledStateActionIds.Action, new[] { eventChoiceProperty });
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
