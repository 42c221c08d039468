/*
 * Sends the device's MDA data property back to the device, starting at block 1 like the read
 * action. The byte count is checked against NumberOfMdaBlocks first. The bytes are then widened to
 * long, reordered by ReversePairs and handed to the shared block reader-writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.MDA
{
    internal class WolverineMdaWriteAction : EulearAction
    {
        public WolverineMdaWriteAction(int numberOfMdaBlocks)
        {
            NumberOfMdaBlocks = numberOfMdaBlocks;
        }

        public int NumberOfMdaBlocks { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ICollection<byte> mdaDataCollection
                = eulearActionParams.DeviceToActOn.Properties[MdaPropertyItemIds.MdaModule][MdaPropertyItemIds.MdaData]
                    .AsBytes().Values;

            // The check runs before anything is sent, so a wrong length throws without touching
            // the device.
            ThrowIfIncorrectMdaDataLength(mdaDataCollection.Count);

            // Send takes long values, so each byte is widened first.
            IEnumerable<long> mdaBytesInReversePairs = mdaDataCollection.Select(x => (long) x).ReversePairs();

            WolverineMdaCommon.CreateBlockReaderWriter(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories)
                .Send(startBlock: 1, dataToSend: mdaBytesInReversePairs);

            // Nothing changes locally, so no items are returned.
            return new PropertyItem[] {};
        }

        private void ThrowIfIncorrectMdaDataLength(int mdaDataLength)
        {
            // Example: 4 blocks require exactly 128 bytes, and 127 or 129 throw
            // InvalidOperationException.
            int expectedMdaDataLength = NumberOfMdaBlocks * 32;
            if (mdaDataLength != expectedMdaDataLength)
            {
                throw new InvalidOperationException($"Incorrect MDA data length. Expected: {expectedMdaDataLength} but got: {mdaDataLength}");
            }
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(MdaWriteActionIds.Action);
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
