/*
 * Reads the device's MDA blocks from block 1 onward and stores them in the device's MDA data
 * property, replacing what it held. Each value is cut to a byte and passed through ReversePairs,
 * the same reordering the write action applies before sending.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.MDA
{
    internal class WolverineMdaReadAction : EulearAction
    {
        public WolverineMdaReadAction(int numberOfMdaBlocks)
        {
            NumberOfMdaBlocks = numberOfMdaBlocks;
        }

        public int NumberOfMdaBlocks { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The byte cast keeps only the low 8 bits of each value read.
            IEnumerable<byte> mdaBytesInWrongOrder
                = WolverineMdaCommon.CreateBlockReaderWriter(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories)
                    .Read(startBlock: 1, numberOfBlocks: NumberOfMdaBlocks)
                        .Select(x => (byte) x);

            var mdaBytes = mdaBytesInWrongOrder.ReversePairs();

            ICollection<byte> mdaDataCollection =
                eulearActionParams.DeviceToActOn.Properties[MdaPropertyItemIds.MdaModule][MdaPropertyItemIds.MdaData].AsBytes().Values;
            // Clearing first makes the property hold exactly the bytes just read, rather than
            // appending to old data.
            mdaDataCollection.Clear();
            mdaDataCollection.AddRange(mdaBytes);

            // The result goes into the property directly, so no items are returned.
            return new PropertyItem[] {};
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(MdaReadActionIds.Action);
        }

        public override bool IsPublic()
        {
            return true;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }
    }
}
