/*
 * Issues one read-info command and interprets the three returned words as a written-events bit
 * mask, the maximum count of written events, and the maximum prompt length in bytes.
 * VoicePromptsInfo keeps those values private and exposes only derived answers. The get-info,
 * read-header, set-enabled and set-volume actions use these answers to decide which events exist
 * on the device.
 */
using System;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsVar1InfoReader
    {
        public VoicePromptsInfo ReadVoicePromptsInfo(EulearActionParams eulearActionParams)
        {
            var readInfoCommand = EzairoVoicePromptsCommandCalculator.GetReadInfoCommand();
            // Words are indexed by position, so a reply shorter than three words makes the list
            // indexer throw.
            var words = eulearActionParams.ConnectionAgent.ReadData(readInfoCommand, 3).ToList();
            var writtenEventsMask = (int)words[0];
            var maxNumberOfWrittenEvents = (int)words[1];
            var maxPromptLengthBytes = (int)words[2];

            return new VoicePromptsInfo(writtenEventsMask, maxNumberOfWrittenEvents, maxPromptLengthBytes);
        }

        public class VoicePromptsInfo
        {
            public VoicePromptsInfo(int writtenEventsMask, int maxNumberOfWrittenEvents, int maxPromptLengthBytes)
            {
                WrittenEventsMask = writtenEventsMask;
                MaxNumberOfWrittenEvents = maxNumberOfWrittenEvents;
                MaxPromptLengthBytes = maxPromptLengthBytes;
            }

            private int WrittenEventsMask { get; set; }

            private int MaxNumberOfWrittenEvents { get; set; }

            private int MaxPromptLengthBytes { get; set; }

            public int GetMaxNumberOfWrittenEvents()
            {
                return MaxNumberOfWrittenEvents;
            }

            public int GetCurrentNumberOfWrittenEvents()
            {
                // Counts set bits through the binary string; a mask of 0b1011 gives "1011" and a
                // count of 3.
                return Convert.ToString(WrittenEventsMask, 2).ToCharArray().Count(x => x == '1');
            }

            public bool IsEventIdWritten(int eventId)
            {
                // Event id 3 gives a bit of 0x8, so a mask of 0x9 reports that event as written
                // and a mask of 0x6 does not.
                var maskBit = 1 << eventId;

                return (WrittenEventsMask & maskBit) == maskBit;
            }

            public int GetMaxNumberOfSamples()
            {
                // For example, 112 bytes gives (112 - 12) * 2 = 200 samples.
                return (MaxPromptLengthBytes - 12) * 2; // 12 bytes of metadata, 2 nibbles per byte of prompt data
            }
        }
    }
}
