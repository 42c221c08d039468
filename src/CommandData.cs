/*
 * Pairs a command ID with a sequence of 64-bit data values; neither can be reassigned after
 * construction.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
  internal class CommandData
  {
    public CommandData(int commandId, IEnumerable<long> data)
    {
      CommandId = commandId;
      Data = data;
    }

    public int CommandId { get; private set; }
    public IEnumerable<long> Data { get; private set; }
  }
}
