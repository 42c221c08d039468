/*
 * Abstract layer over a connection offering send and read overloads; the overloads that take a
 * CommandHistory let an implementation skip repeated sends or answer reads from that history.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;

namespace TorreVik.Eulear.EulearApi
{
  internal abstract class ConnectionAgent
  {
    public abstract void SendData(Int64 commandId, IEnumerable<Int64> values);
    public abstract void SendData(Int64 commandId, IEnumerable<Int64> values, CommandHistory commandHistory);
    public abstract IEnumerable<Int64> ReadData(Int64 commandId, Int32 numValues);
    public abstract IEnumerable<Int64> ReadData(Int64 commandId, Int32 numValues, CommandHistory commandHistory);
  }
}
