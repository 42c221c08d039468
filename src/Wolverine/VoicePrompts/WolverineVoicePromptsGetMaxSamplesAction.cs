/*
 * Asks the device for its maximum voice-prompt block count and turns it into a sample count
 * returned as a single numeric property. It sends the read-max-blocks command, unpacks the reply
 * from 20-bit words into bytes, and uses only the first unpacked value. The action is public and
 * carries no tags.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities;
using WordRepacker = TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptsGetMaxSamplesAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var calculator = new WolverineVoicePromptsCommandCalculator();
            var readMaxBlocksCommand = calculator.GetReadMaxBlocksCommand();

            // The 3 is the second argument to ReadData, and the reply is fed straight into the
            // 20-bit unpacker.
            var maxBlocksWords = eulearActionParams.ConnectionAgent.ReadData(readMaxBlocksCommand, 3);
            var maxBlocksUnpacked = WordRepacker.Word20BitToBytes.Unpack(maxBlocksWords);
            var maxSamples = MaxSamplesFromMaxBlocks((int)maxBlocksUnpacked.First());
            
            return new PropertyItem[]
            {
                CreateMaxSamplesPropertyItem(maxSamples)
            };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(VoicePromptsGetMaxSamplesActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static int MaxSamplesFromMaxBlocks(int maxBlocks)
        {
            // Example: 10 blocks give 10 * 12 - 4 = 116 bytes, then 116 * 2.5 = 290, doubled to
            // 580 samples. With 117 bytes, 292.5 is truncated to 292 before doubling, giving 584.
            var numBytesAvailable = maxBlocks * 12 - 4;
            var maxSamples = (int)((numBytesAvailable) * 2.5f) * 2;
            return maxSamples;
        }

        private static NumericPropertyItem CreateMaxSamplesPropertyItem(int maxSamples)
        {
            return new NumericPropertyItem(VoicePromptsGetMaxSamplesActionIds.Out.MaxNumberOfSamples)
            {
                Value = maxSamples
            };
        }
    }
}
