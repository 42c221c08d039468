/*
 * Sends commands exactly as WolverineCommsFormatter encodes them. It reads numValues + 3 bytes
 * back and decodes them with the same formatter. The commandId argument is not used when reading.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
  public class WolverineProtocolSda : WolverineProtocol
  {
    public override void SendData(Transport transport, long commandId, IEnumerable<long> values)
    {
      var encoded = WolverineCommsFormatter.Encode(commandId, values);
      transport.SendData(encoded);
    }

    public override IEnumerable<long> ReadData(Transport transport, long commandId, int numValues)
    {
      return WolverineCommsFormatter.Decode(transport.ReceiveData(numValues + 3));  
    }
  }
}
