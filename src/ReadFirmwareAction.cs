/*
 * Base action that reads the device firmware table block by block through a
 * FirmwareTableInterpreter and exposes the parsed result as FirmwareInfo. The interpreter sees
 * block data only through DoAction, so CreateFirmwareInfo depends on a prior read. The action is
 * not public, returns no items and has no tags.
 */
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    abstract class ReadFirmwareAction : EulearAction
    {
        protected ReadFirmwareAction(FirmwareTableInterpreter firmwareTableInterpreter)
        {
            Interpreter = firmwareTableInterpreter;
        }

        private FirmwareTableInterpreter Interpreter { get; set; }

        public FirmwareInfo CreateFirmwareInfo()
        {
            return Interpreter.CreateFirmwareInfo();
        }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ReadFirmware(eulearActionParams.ConnectionAgent);
            return new PropertyItem[0];
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ReadFirmwareActionIds.Action);
        }

        public override bool IsPublic()
        {
            return false;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        private void ReadFirmware(ConnectionAgent connectionAgent)
        {
            bool finished = false;
            int blockIndex;
            // Reads at most 10 blocks and stops as soon as HandleReadData reports the end. Each
            // read uses the interpreter's command for that block index and its per-block value
            // count.
            for (blockIndex = 0; !finished && blockIndex < 10; blockIndex++)
            {
                var blockValues = connectionAgent.ReadData(Interpreter.GetReadCommandForBlock(blockIndex), Interpreter.GetNumValuesToReadPerBlock());
                finished = Interpreter.HandleReadData(blockIndex, blockValues);
            }
            // After the loop, blockIndex is 10 whenever no end was found, so hitting the limit
            // throws. An end found in block 9 leaves finished true, so it does not throw.
            if (!finished && blockIndex >= 10)
            {
                throw new System.InvalidOperationException("Did not encounter end of FirmwareTable within " + 10 + " blocks");
            }
        }
    }
}
