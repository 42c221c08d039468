/*
 * Packs MDA bytes into 24-bit words for writing, three bytes per word. It requires exactly 48
 * bytes per block, so each block becomes 16 words. The length check runs inside
 * CreateDataToSubmit, before any packing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.MDA
{
    class EzairoMdaSubmitCommand
    {
        public const int CommandId = EzairoMdaCommon.WriteBaseCommand;

        public EzairoMdaSubmitCommand(int numberOfMdaBlocks, IEnumerable<byte> bytes)
        {
            NumberOfMdaBlocks = numberOfMdaBlocks;
            // ToList takes a snapshot, so later changes to the source collection do not change
            // what is submitted.
            Bytes = bytes.ToList();
        }

        private int NumberOfMdaBlocks { get; set; }
        private List<byte> Bytes { get; set; }

        public int GetCommandId()
        {
            return CommandId;
        }

        public IEnumerable<long> CreateDataToSubmit()
        {
            ThrowIfIncorrectMdaDataLength();

            var bitPacker = VariableBitValuePackerFactory.LegacyInstance.GetPacker(true);
            foreach (byte b in Bytes)
            {
                bitPacker.AddValue(b, 8);
            }

            // Groups the 8-bit values into 24-bit words; for example, 48 bytes become 16 words.
            return bitPacker.GetPackedDataAsLongs(24);
        }

        void ThrowIfIncorrectMdaDataLength()
        {
            int expectedBytes = NumberOfMdaBlocks*48;
            if (Bytes.Count != expectedBytes)
            {
                throw new System.InvalidOperationException("Incorrect MDA data length. Expected: " + expectedBytes +
                                                           " but got: " + Bytes.Count);
            }
        }
    }
}
