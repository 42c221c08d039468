/*
 * Writes a complete voice prompt for one event. Header values come from the event's properties on
 * the device model, and sample data from the action's byte property. The first block is sent with
 * the event-specific write-first-block command and carries four header words, then up to eight
 * sample words. The remaining samples follow in zero-padded blocks sent with the write-next-block
 * command. That command takes no event id, so those blocks must follow the first one in this
 * order. A disabled event writes just the header block.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptsWriteAction : EulearAction
    {
        public WolverineVoicePromptsWriteAction(WolverineVoicePromptEventsInfo voicePromptEventsInfo, WolverineVoicePromptsVolumeCalculator volumeCalculator)
        {
            VoicePromptEventsInfo = voicePromptEventsInfo;
            VolumeCalculator = volumeCalculator;
        }

        public WolverineVoicePromptsVolumeCalculator VolumeCalculator { get; private set; }
        public WolverineVoicePromptEventsInfo VoicePromptEventsInfo { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var commandStrategy = new WolverineVoicePromptsCommandCalculator();

            var eventName = eulearActionParams.PropertyToActOn[VoicePromptsWriteActionIds.EventNameToWrite].AsChoice().Value.ChoiceIdentifier;
            var eventId = VoicePromptEventsInfo.EventIdFromEventName(eventName);

            var eventProperty = eulearActionParams.DeviceToActOn.Properties[
                VoicePromptsPropertyItemIds.VoicePromptsModule][eventName];
            var enabled = eventProperty[VoicePromptsPropertyItemIds.Enabled].AsBool();
            var volume = eventProperty[VoicePromptsPropertyItemIds.Volume_dB].AsNumeric().Value;
            var customId = eventProperty[VoicePromptsPropertyItemIds.CustomId].AsNumeric().Value;

            // Samples are packed only for an enabled event. Otherwise the list is empty, and no
            // next blocks are sent.
            var writtenWords = enabled ? GetSampleWords(eulearActionParams) : new List<long>();

            var firstBlockCommand = commandStrategy.GetWriteFirstBlockCommand(eventId);

            // This is ceiling division of the sample-word count plus the 4 header words by the
            // block size. With no samples it is 1 for any block size of 4 or more.
            var promptSampleBlockCountPlus1 = (writtenWords.Count + 4 + WolverineConstants.Num20BitWordsPerBlock - 1) / WolverineConstants.Num20BitWordsPerBlock;

            // This is the header layout the read-header and set actions decode: enabled flag,
            // block count, DSP volume, custom id. The cast drops any fractional part of customId.
            var firstWords = new List<long>()
            {
                enabled ? 1 : 0,
                promptSampleBlockCountPlus1,
                VolumeCalculator.VolumeToDspFormat(volume),
                (long)customId
            };
            firstWords.AddRange(writtenWords.Take(8));

            // PadOrTruncate fills a short first block with zero words so a full block is always
            // sent.
            var firstBlockPaddedWords = firstWords.PadOrTruncate(WolverineConstants.Num20BitWordsPerBlock, 0);
            eulearActionParams.ConnectionAgent.SendData(firstBlockCommand, Word20BitToBytes.Pack(firstBlockPaddedWords));

            // Samples beyond the first eight continue in batches of Num20BitWordsPerBlock. A
            // shorter last batch is zero-padded before sending.
            var remainingWords = writtenWords.Skip(8);
            var remainingWordBlocks = remainingWords.Batch(WolverineConstants.Num20BitWordsPerBlock);

            var nextBlockCommand = commandStrategy.GetWriteNextBlockCommand();
            foreach (var remainingWordBlock in remainingWordBlocks)
            {
                var blockPaddedWords = remainingWordBlock.PadOrTruncate(WolverineConstants.Num20BitWordsPerBlock, 0);
                eulearActionParams.ConnectionAgent.SendData(nextBlockCommand, Word20BitToBytes.Pack(blockPaddedWords));
            }

            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var eventChoiceProperty = VoicePromptEventsInfo.CreateEventChoicePropertyItem(VoicePromptsWriteActionIds.EventNameToWrite);
            var voicePromptSamplesProperty = new BytesPropertyItem(VoicePromptsWriteActionIds.VoicePromptSamples);

            return new PropertyGroup(VoicePromptsWriteActionIds.Action, new PropertyItem[] { eventChoiceProperty, voicePromptSamplesProperty });
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Packs the low 4 bits of each byte into 20-bit words, five values per word, with the
        /// first value in the highest nibble. Bytes 1, 2, 3, 4, 5, 6 give 0x12345, then 0x60000,
        /// the last word being zero-filled at the low end. High nibbles are dropped, and an empty
        /// input gives an empty list.
        /// </summary>
        private static List<long> GetSampleWords(EulearActionParams eulearActionParams)
        {
            var promptSampleBytes = eulearActionParams.PropertyToActOn[VoicePromptsWriteActionIds.VoicePromptSamples].AsBytes().Values;
            var promptSampleWords = new List<long>();

            const int numBitsInWord = 20;
            const int numBitsPerValue = 4;
            const int numValuesInWord = numBitsInWord / numBitsPerValue;

            // Both counters start at -1 so the first byte opens a new word. Each new word resets
            // valueOffset to 4, so the shifts run 16, 12, 8, 4, 0.
            var wordCount = -1;
            var valueOffset = -1;
            foreach (var value in promptSampleBytes)
            {
                if (valueOffset < 0)
                {
                    promptSampleWords.Add(0);
                    ++wordCount;
                    valueOffset = numValuesInWord - 1;
                }

                promptSampleWords[wordCount] |= (value & 0xf) << (valueOffset * numBitsPerValue);
                --valueOffset;
            }

            return promptSampleWords;
        }
    }
}
