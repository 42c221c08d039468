/*
 * Public Connection that forwards open, send, read and close calls unchanged to a
 * WolverineConnection. That connection is built over the given transport with the Voyageur
 * protocol. The public constructor supplies a TraceSourceLogger named after this class, which
 * records nothing; the internal constructor accepts any logger.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    public class VoyageurConnection : Connection
    {
        public VoyageurConnection(Transport transport)
            : this(transport, CreateDefaultLogger())
        {
        }

        internal VoyageurConnection(Transport transport, Logger logger)
        {
            // Created once per connection; all four overrides share this instance.
            WolverineConnection = new WolverineConnection(transport, new WolverineProtocolVoyageur(), logger);
        }

        private WolverineConnection WolverineConnection { get; set; }

        private static Logger CreateDefaultLogger()
        {
            return new TraceSourceLogger(typeof(VoyageurConnection).FullName);
        }

        public override void Open() => WolverineConnection.Open();

        public override void SendData(long commandId, IEnumerable<long> values) => WolverineConnection.SendData(commandId, values);

        public override IEnumerable<long> ReadData(long commandId, int numValues) => WolverineConnection.ReadData(commandId, numValues);

        public override void Close() => WolverineConnection.Close();
    }
}
