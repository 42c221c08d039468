/*
 * Turns action parameters into a delegate that writes unblocked data as 16-word blocks with the
 * block id at bit 18.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo
{
    using System.Collections.Generic;

    internal static class EzairoReaderWriterExtensions
    {
        public delegate void WriteEzairoCommandWithBlockIdStartBit18(int commandId, IEnumerable<long> dataNotBlocked);

        public static WriteEzairoCommandWithBlockIdStartBit18 CreateEzairoBlockIdStartBit18CommandWriter(this EulearActionParams eulearActionParams, string commandHistoryId)
        {
            // Each call of the delegate makes a new writer whose base command is the given
            // commandId, starting at block 0 and logging to the named history.
            return (commandId, data) => new EzairoWriter16WordBlocksBlockIdStartBit18(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories[commandHistoryId], commandId).Write(0, data);
        }
    }
}
