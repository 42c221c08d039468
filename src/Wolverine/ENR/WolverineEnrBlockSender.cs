/*
 * Sends ENR blocks over a ConnectionAgent, with one SendData call per block, and passes the
 * CommandHistory given at construction to each call. Plain and extended data types differ only in
 * the base module command ID that is passed to SendBlocks.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.ENR
{
    internal class WolverineEnrBlockSender
    {
        public WolverineEnrBlockSender(ConnectionAgent connectionAgent, CommandHistory commandHistory)
        {
            ConnectionAgent = connectionAgent;
            CommandHistory = commandHistory;
        }
        
        private ConnectionAgent ConnectionAgent { get; set; }
        private CommandHistory CommandHistory { get; set; }

        public void SendEnrBlocks(long datatypeId, IEnumerable<IEnumerable<long>> blocksToSend)
        {
            SendBlocks(175L, datatypeId, blocksToSend);
        }

        public void SendExtendedEnrBlocks(long datatypeId, IEnumerable<IEnumerable<long>> blocksToSend)
        {
            SendBlocks(431L, datatypeId, blocksToSend);
        }

        private void SendBlocks(long moduleCommandId, long datatypeId, IEnumerable<IEnumerable<long>> blocksToSend)
        {
            const long blockMultiplier = 0x400L;

            // The data type is shifted up by 12 bits, and each block index adds a further 0x400.
            // For example, base 175 with data type 2 and block 1 gives 175 + 8192 + 1024 = 9391.
            long commandId = moduleCommandId + (datatypeId << 12);
            // The blocks are materialised once, so the count and the indexed reads don't re-run
            // the block query. An empty sequence sends nothing.
            var blockCollection = blocksToSend.ToList();
            for (int blockIndex = 0; blockIndex < blockCollection.Count; blockIndex++)
            {
                long combinedCommandId = commandId + blockMultiplier * blockIndex;
                ConnectionAgent.SendData(combinedCommandId, blockCollection[blockIndex], CommandHistory);
            }
        }
    }
}
