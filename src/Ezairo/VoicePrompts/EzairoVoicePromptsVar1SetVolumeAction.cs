/*
 * Writes a new volume for one written event by a read-modify-write of its header. DoAction fetches
 * the front input calibration, resolves the chosen event, rejects it unless its written bit is
 * set, and reads the target Volume_dB from the device object. GetVolumeWorld combines that volume
 * with the module's InjectAtInput flag and the averaged calibration to compute a separate volume
 * word. The action then reads sixteen header words, puts the raw volume into bits 1 to 8 of word
 * 0, replaces word 2 with the computed word, and writes all sixteen back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsVar1SetVolumeAction : EulearAction
    {
        public EzairoVoicePromptsVar1SetVolumeAction(EzairoVoicePromptsEventsInfo eventsInfo)
        {
            EventsInfo = eventsInfo;
        }

        public EzairoVoicePromptsEventsInfo EventsInfo { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;

            // The calibration is fetched before the event checks, so it is obtained even when the
            // action later throws.
            var inputCal = eulearActionParams.Scheme2FrontInputCal(false);

            // Read event Id from Eulear
            var eventNameToSetVolume = eulearActionParams.DeviceToActOn.Actions[VoicePromptsSetVolumeActionIds.Action][VoicePromptsSetVolumeActionIds.EventNameToSetVolume].AsChoice();
            var eventName = eventNameToSetVolume.Value.ChoiceIdentifier;
            var eventId = EventsInfo.EventIdFromEventName(eventName);

            // Check if the event has been written before we try to write its volume
            var voicePromptsInfoReader = new EzairoVoicePromptsVar1InfoReader();
            var voicePromptsInfo = voicePromptsInfoReader.ReadVoicePromptsInfo(eulearActionParams);
            if (!voicePromptsInfo.IsEventIdWritten(eventId))
            {
                throw new InvalidOperationException(
                    $"Cannot set volume for VoicePrompts Event '{eventName}'. Set volume can only be performed on Events that have been written");
            }

            var voicePromptsModule = eulearActionParams.DeviceToActOn.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule];
            // The cast truncates toward zero, so -10.7 becomes -10, and that integer feeds both
            // word 0 and the volume calculator.
            var volume = (int)voicePromptsModule[eventName][VoicePromptsPropertyItemIds.Volume_dB].GetDecimal();
            // The volume word is computed before the header read, so if Validate throws, nothing
            // has been sent to the device.
            var volumeWord = GetVolumeWorld(volume, eventName, voicePromptsModule, inputCal);

            // Read header
            var readHeaderCommand = EzairoVoicePromptsCommandCalculator.GetReadPromptHeaderCommand(eventId);
            var readWords = connectionAgent.ReadData(readHeaderCommand, 16).ToList();

            // Update word 0 with new volume preserving first bit
            var word0 = (int)readWords[0];
            // Keeps bit 0 (the enabled flag) and bits 9 to 23, clearing the 8-bit volume field and
            // bits 24 and up.
            word0 &= 0xFFFE01;
            // Stores the low 8 bits of the two's complement volume. For example, -10 gives 0xF6,
            // shifted to 0x1EC, so an enabled word 0x001 becomes 0x1ED.
            word0 |= (volume & 0xFF) << 1;
            readWords[0] = word0;

            // Update word 2 with new volume
            readWords[2] = volumeWord;

            // Write back full header
            var writeFirstBlockCommand = EzairoVoicePromptsCommandCalculator.GetWriteFirstBlockCommand(eventId);
            // Words 0 and 2 are the only ones altered; the other fourteen go back exactly as read.
            connectionAgent.SendData(writeFirstBlockCommand, readWords);

            return EmptyActionResult;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            var children = new[] { EventsInfo.CreateEventChoicePropertyItem(VoicePromptsSetVolumeActionIds.EventNameToSetVolume) };

            return new PropertyGroup(VoicePromptsSetVolumeActionIds.Action, children);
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

        private long GetVolumeWorld(int volume, string eventName, PropertyItem voicePromptsModule, IEnumerable<Point2D> inputCal)
        {
            // Taken from the device object, where the read-input-inject action stores the value it
            // reads from the device.
            var injectAtInput = voicePromptsModule[VoicePromptsPropertyItemIds.InjectAtInput].AsBool();
            // Averages the Y values of the calibration points; an empty set makes Average throw.
            var frontInputAverageCal = inputCal.Select(x => x.Y).Average();

            var volumeCalculator = new EzairoVoicePromptsVar1VolumeCalculator(volume, injectAtInput, frontInputAverageCal);
            volumeCalculator.Validate(eventName);

            return volumeCalculator.CalculateVolumeWord();
        }
    }
}
