/*
 * Abstract send and read operations that WolverineConnection delegates to, passing the transport
 * to use on each call.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    public abstract class WolverineProtocol
    {
        public abstract void SendData(Transport transport, long commandId,
				IEnumerable<long> values);

        /// <summary>
        /// WolverineConnection always asks for its full 32-value block here, then keeps only the
        /// values requested.
        /// </summary>
        public abstract IEnumerable<long> ReadData(Transport transport, long commandId, int numValues);
    }
}
