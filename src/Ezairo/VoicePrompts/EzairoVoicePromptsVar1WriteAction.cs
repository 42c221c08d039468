namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.Utilities;

    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemExtensions;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts.VoicePromptsWriteActionIds;
    using static TorreVik.Eulear.Utilities.ExceptionMethods;
    using static TorreVik.Eulear.Utilities.SequenceExtensions;

    /// <summary>
    /// Implements VoicePrompts write functionality.
    /// </summary>
    internal class EzairoVoicePromptsVar1WriteAction : EulearAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoVoicePromptsVar1WriteAction"/> class.
        /// </summary>
        /// <param name="eventsInfo">VoicePrompts events info.</param>
        public EzairoVoicePromptsVar1WriteAction(EzairoVoicePromptsEventsInfo eventsInfo)
        {
            this.EventsInfo = eventsInfo;
        }

        /// <summary>
        /// Gets the VoicePrompts events info.
        /// </summary>
        /// <value>VoicePrompts events info.</value>
        public EzairoVoicePromptsEventsInfo EventsInfo { get; private set; }

        /// <summary>
        /// VoicePrompts write action.
        /// </summary>
        /// <param name="eulearActionParams">Action information.</param>
        /// <returns>Resulting Property Items from this Action.</returns>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;

            /* Get the user provided event name to write and it's size */
            var eventNameToWrite = eulearActionParams.DeviceToActOn
                .Actions[VoicePromptsWriteActionIds.Action][VoicePromptsWriteActionIds.EventNameToWrite].AsChoice().Value.ChoiceIdentifier;
            var eventIdToWrite = this.EventsInfo.EventIdFromEventName(eventNameToWrite);

            /* Read the VoicePrompts info so we know what the max number of written events is */
            var infoReader = new EzairoVoicePromptsVar1InfoReader();
            var voicePromptsInfo = infoReader.ReadVoicePromptsInfo(eulearActionParams);
            // Rewriting an event id that is already on the device is allowed even when the table
            // is full. Only a new id beyond the maximum is rejected.
            if (voicePromptsInfo.GetCurrentNumberOfWrittenEvents() >= voicePromptsInfo.GetMaxNumberOfWrittenEvents()
                && !voicePromptsInfo.IsEventIdWritten(eventIdToWrite))
            {
                throw new InvalidOperationException(
                    "Cannot write VoicePrompts Event '" + eventNameToWrite + "'. The maximum amount of VoicePrompt Events (" 
                    + voicePromptsInfo.GetMaxNumberOfWrittenEvents() + ") have already been written. An existing VoicePrompt Event " 
                    + "must be Cleared before writing a new one."
                    );
            }

            /* Generate the data to submit for our single VoicePromptsEvent based on the UI updated VoicePromptsEvent property. */
            var allSubmitData = GenerateSubmitData(eulearActionParams, eventNameToWrite, voicePromptsInfo.GetMaxNumberOfSamples());

            /* Get the Write commands we are going to submit too */
            var writeFirstBlockCommand = EzairoVoicePromptsCommandCalculator.GetWriteFirstBlockCommand(eventIdToWrite);
            var writeNextBlockCommand = EzairoVoicePromptsCommandCalculator.GetWriteNextBlockCommand();

            /* Break our SubmitData into blocks of 16 (last block may be padded AND/OR truncated so that it's 16)*/
            const int numWordsInBlock = 16;
            // Blocks are always exactly 16 words. A short final block is padded with zeros, and
            // the device sees the data only as whole blocks.
            var allSubmitDataBlocks = allSubmitData
                .Batch(numWordsInBlock)
                .Select(x => x.PadOrTruncate(numWordsInBlock, 0 /* Pad with 0's */))
                .ToList();

            /* Write out the first block with the "WriteFirst" command */
            connectionAgent.SendData(writeFirstBlockCommand, allSubmitDataBlocks[0]);

            /* Write all the rest of the blocks */
            for (var blockIndex = 1; blockIndex < allSubmitDataBlocks.Count; blockIndex++)
            {
                connectionAgent.SendData(writeNextBlockCommand, allSubmitDataBlocks[blockIndex]);
            }

            return EmptyActionResult;
        }

        /// <summary>
        /// Creates the definition for this Action.
        /// </summary>
        /// <returns>Newly created Action definition.</returns>
        public override PropertyGroup CreateActionDefinition()
        {
            var actionProperties = new PropertyItem[]
            {
                this.EventsInfo.CreateEventChoicePropertyItem(VoicePromptsWriteActionIds.EventNameToWrite),
                new BytesPropertyItem(VoicePromptsWriteActionIds.VoicePromptSamples),
            };

            return new PropertyGroup(VoicePromptsWriteActionIds.Action, actionProperties);
        }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <returns>Tags.</returns>
        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <summary>
        /// Gets a value indicating whether or not method is public.
        /// </summary>
        /// <returns>True if method is public; false otherwise.</returns>
        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Generates the data to submit.
        /// </summary>
        /// <param name="eulearActionParams">Action params.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="maxNumberOfSamples">Max number of samples for this Event.</param>
        /// <returns>Complete amount of data to submit.</returns>
        private static IEnumerable<long> GenerateSubmitData(EulearActionParams eulearActionParams, string eventName, int maxNumberOfSamples)
        {
            var inputCal = eulearActionParams.Scheme2FrontInputCal(false);
            var voicePromptsModule = eulearActionParams.DeviceToActOn.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule];
            var eventProperty = voicePromptsModule[eventName];

            var enabled = eventProperty[VoicePromptsPropertyItemIds.Enabled].AsBool();
            var volume = (int)eventProperty[VoicePromptsPropertyItemIds.Volume_dB].GetDecimal();
            var customId = (int)eventProperty[VoicePromptsPropertyItemIds.CustomId].GetDecimal();
            var voicePromptSamples = eulearActionParams.PropertyToActOn[VoicePromptsWriteActionIds.VoicePromptSamples].AsBytes().Values;

            // The custom id must fit in 24 bits, because it is sent as one whole data word.
            ThrowInvalidOperationIfValueOutOfRange($"VoicePrompts '{eventName}' CustomId", string.Empty, customId, 0, (1 << 24) - 1);
            // The sample count is limited by the maximum the device reports. An empty sample list
            // is accepted and gives a header-only write.
            ThrowInvalidOperationIfValueOutOfRange("Number of VoicePromptsWriteAction.VoicePromptSamples", string.Empty, voicePromptSamples.Count, 0, maxNumberOfSamples);

            // The header is 4 words: enabled/volume, block count, volume word and custom id. Word
            // 0 keeps only the low 8 bits of the volume shifted up by one, so -10 becomes 246 and
            // the word is 492 | enabled.
            var writes = new List<long>()
            {
                GetEnabledAndUserVolumeWord(enabled, volume),
                0, // Block count is updated later
                GetVolumeWorld(volume, eventName, voicePromptsModule, inputCal),
                (long)customId
            };

            var sampleWords = GetSampleWords(voicePromptSamples);
            writes.AddRange(sampleWords);

            // The block count includes the header words and rounds up. For example, 4 header words
            // plus 10 sample words gives 14 words and 1 block, and 17 words gives 2 blocks.
            var blockCount = (writes.Count + 15) / 16;
            // This is filled in only after the sample words are appended, because the count
            // depends on the total length.
            writes[1] = blockCount;

            return writes;
        }

        /// <summary>
        /// Gets the Enabled and User Volume combined Word.
        /// </summary>
        /// <param name="enabled">Indicates if enabled.</param>
        /// <param name="volume">User volume.</param>
        /// <returns>Enabled and User Volume Word.</returns>
        private static long GetEnabledAndUserVolumeWord(bool enabled, int volume)
        {
            /* 8 bits of volume plus enabled bit at 0 */
            return (enabled ? 1 : 0) | ((volume & ((1 << 8) - 1)) << 1);
        }

        /// <summary>
        /// Gets the volume Word.
        /// </summary>
        /// <param name="volume">Volume.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="voicePromptsModule">VoicePrompts PropertyItem.</param>
        /// <param name="inputCal">Input Calibration data.</param>
        /// <returns>Volume Word.</returns>
        private static long GetVolumeWorld(int volume, string eventName, PropertyItem voicePromptsModule, IEnumerable<Point2D> inputCal)
        {
            var injectAtInput = voicePromptsModule[VoicePromptsPropertyItemIds.InjectAtInput].AsBool();
            // The volume word uses the mean Y value of the calibration points. An empty
            // calibration would make Average throw.
            var averageInputCal = inputCal.Select(x => x.Y).Average();

            var volumeCalculator = new EzairoVoicePromptsVar1VolumeCalculator(volume, injectAtInput, averageInputCal);
            volumeCalculator.Validate(eventName);
            return volumeCalculator.CalculateVolumeWord();
        }

        /// <summary>
        /// Gets the sample words.
        /// </summary>
        /// <param name="samples">Samples.</param>
        /// <returns>Sample Words.</returns>
        private static IEnumerable<long> GetSampleWords(IEnumerable<byte> samples)
        {
            var words = new List<long>();

            // Starting at -1 forces a new word to be added on the first sample. With no samples,
            // no words are returned.
            var wordIndex = -1;
            var startBit = -1;
            foreach (var sample in samples)
            {
                if (startBit < 0)
                {
                    words.Add(0);
                    wordIndex++;

                    // Each word holds six 4-bit samples at bits 20, 16, 12, 8, 4 and 0, filling 24
                    // bits with the first sample in the highest nibble. For example, 7 samples
                    // give 2 words, and the second word has only bits 20 to 23 set.
                    startBit = 20;
                }

                /* lower 4 bits of each sample only */
                words[wordIndex] |= (uint)((sample & 0x0f) << startBit);

                // After bit 0 is used this becomes negative, which starts a new word on the next
                // sample.
                startBit -= 4;
            }

            return words;
        }
    }
}
