/*
 * Sends a fixed command with no data words over a connection agent, then makes one named command
 * history take on the contents of another.
 */
using System.Linq;
using TorreVik.Eulear.EulearApi.History;

namespace TorreVik.Eulear.EulearApi
{
    internal class SendCommandAndCopyHistory
    {
        public SendCommandAndCopyHistory(
            int commandId,
            string commandHistoryIdFrom,
            string commandHistoryIdTo)
        {
            this.CommandId = commandId;
            this.CommandHistoryIdFrom = commandHistoryIdFrom;
            this.CommandHistoryIdTo = commandHistoryIdTo;
        }

        private int CommandId { get; set; }

        private string CommandHistoryIdFrom { get; set; }

        private string CommandHistoryIdTo { get; set; }

        /// <summary>
        /// The send comes before the copy, so if SendData throws, the target history keeps its old
        /// contents; both ids index the same collection.
        /// </summary>
        public void Execute(ConnectionAgent connectionAgent, CommandHistories commandHistories)
        {
            connectionAgent.SendData(this.CommandId, Enumerable.Empty<long>());
            var commandHistoryFrom = commandHistories[this.CommandHistoryIdFrom];
            commandHistories[this.CommandHistoryIdTo].ReplaceWith(commandHistoryFrom);
        }
    }
}
