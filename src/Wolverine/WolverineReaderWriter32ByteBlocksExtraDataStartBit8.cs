/*
 * Reads and writes runs of consecutive 32-byte blocks. Each block command is a base read or write
 * command with the block number in bits 8 and up. After every block read or sent, the command
 * history copies the data between the block's read command and its write command. This keeps both
 * entries in step, whichever direction was used.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineReaderWriter32ByteBlocksExtraDataStartBit8
    {
        private const int BytesPerBlock = 32;

        public WolverineReaderWriter32ByteBlocksExtraDataStartBit8(ConnectionAgent connectionAgent,
            CommandHistory commandHistory, int baseReadCommand, int baseWriteCommand)
        {
            ConnectionAgent = connectionAgent;
            CommandHistory = commandHistory;
            BaseReadCommand = baseReadCommand;
            BaseWriteCommand = baseWriteCommand;
        }

        private ConnectionAgent ConnectionAgent { get; set; }
        private CommandHistory CommandHistory { get; set; }
        private int BaseReadCommand { get; set; }
        private int BaseWriteCommand { get; set; }

        public IEnumerable<long> Read(int startBlock, int numberOfBlocks)
        {
            var data = new List<long>();
            for (int block = startBlock; block < startBlock + numberOfBlocks; block++)
            {
                int commandForBlockRead = GetCommandForBlockExtraDataStartBit8(BaseReadCommand, block);
                IEnumerable<long> readData = ConnectionAgent.ReadData(commandForBlockRead, BytesPerBlock,
                    CommandHistory);

                int commandForBlockWrite = GetCommandForBlockExtraDataStartBit8(BaseWriteCommand, block);
                // After a read, the same data is stored in the history under the write command.
                CommandHistory.CopyData(commandForBlockRead, commandForBlockWrite);

                data.AddRange(readData);
            }
            return data;
        }

        public void Send(int startBlock, IEnumerable<long> dataToSend)
        {
            // Data is split into 32-value batches, one per block. The last batch may be shorter.
            var batchedData = dataToSend.Batch(BytesPerBlock).ToList();
            for (int block = startBlock; block < startBlock + batchedData.Count; block++)
            {
                int commandForBlockWrite = GetCommandForBlockExtraDataStartBit8(BaseWriteCommand, block);
                ConnectionAgent.SendData(commandForBlockWrite, batchedData[block - startBlock], CommandHistory);

                int commandForBlockRead = GetCommandForBlockExtraDataStartBit8(BaseReadCommand, block);
                // After a write, the history gets the same data under the read command.
                CommandHistory.CopyData(commandForBlockWrite, commandForBlockRead);
            }
        }

        private static int GetCommandForBlockExtraDataStartBit8(int baseCommand, int blockNumber)
        {
            // Unlike the firmware read command, there is no plus one here. Example: base 0x0C with
            // block 2 gives 0x20C.
            return baseCommand | (blockNumber << 8);
        }
    }
}
