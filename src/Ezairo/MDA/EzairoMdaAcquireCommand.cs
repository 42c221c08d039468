/*
 * Checks and unpacks the words read back from MDA blocks into bytes. Each block is 16 words of 24
 * bits, so it yields 48 bytes. The word count is checked against the block count before the legacy
 * unpacker splits each 24-bit word into three 8-bit values.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.MDA
{
    class EzairoMdaAcquireCommand
    {
        public const int CommandId = EzairoMdaCommon.ReadBaseCommand;

        public EzairoMdaAcquireCommand(int numberOfMdaBlocks)
        {
            NumberOfMdaBlocks = numberOfMdaBlocks;
        }

        public int NumberOfMdaBlocks { get; private set; }

        public int GetCommandId()
        {
            return CommandId;
        }

        public int GetNumberOfWordsToAcquire()
        {
            // Each block is 16 data words.
            return NumberOfMdaBlocks * 16;
        }

        public IEnumerable<byte> CreateAcquiredProperties(IEnumerable<long> acquiredData)
        {
            // Materializes the input once, so counting it and unpacking it do not enumerate the
            // source twice.
            IList<long> acquiredDataAsList = acquiredData as IList<long> ?? acquiredData.ToList();
            ThrowIfIncorrectAcquiredDataLength(acquiredDataAsList.Count);

            IVariableBitValuesUnpacker bitPacker = bitPackerFactory.GetUnpacker(acquiredDataAsList.Select(x => (int)x), 24, true);
            // Each 24-bit word gives 3 bytes; for example, 2 blocks are 32 words, which give 96
            // bytes.
            int numBytes = acquiredDataAsList.Count * 3;
            return Enumerable.Range(0, numBytes).Select(_ => (byte) bitPacker.RetrieveBitsAsValue(8)).ToList();
        }

        private void ThrowIfIncorrectAcquiredDataLength(int acquiredDataLength)
        {
            int expectedDataLength = GetNumberOfWordsToAcquire();
            if (acquiredDataLength != expectedDataLength)
            {
                throw new System.InvalidOperationException("Incorrect MDA acquired data length. Expected: " + 
                    expectedDataLength + " but got: " + acquiredDataLength);
            }
        }

        readonly VariableBitValuePackerFactory bitPackerFactory = VariableBitValuePackerFactory.LegacyInstance;
    }
}
