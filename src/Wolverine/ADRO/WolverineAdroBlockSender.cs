/*
 * Sends an ADRO block list over the connection with one SendData call per block, in list order,
 * giving each block its own id built from the subcommand number and the block's position. An empty
 * list sends nothing.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    class WolverineAdroBlockSender
    {
        public WolverineAdroBlockSender(ConnectionAgent connectionAgent, CommandHistory commandHistory)
        {
            ConnectionAgent = connectionAgent;
            CommandHistory = commandHistory;
        }

        private ConnectionAgent ConnectionAgent { get; set; }
        private CommandHistory CommandHistory { get; set; }

        public void SendBlocks(long subcommandId,
            IEnumerable<IEnumerable<long>> blocksToSend)
        {
            long adro_command_id = 11;
            long first_subcommand_id = adro_command_id + 0x10 * subcommandId;
            var blocksToSendList = blocksToSend.ToList();
            for (int i = 0; i < blocksToSendList.Count; i++)
            {
                // Ids step by 0x80 per block, starting one step above the base; for subcommand 2
                // the base is 11 + 32 = 43, so blocks 0 and 1 go out as 171 and 299.
                long subcommandId2 = first_subcommand_id + (i + 1) * 0x80;
                ConnectionAgent.SendData(subcommandId2, blocksToSendList[i], CommandHistory);
            }

        }

    }
}
