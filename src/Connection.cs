/*
 * Abstract transport: open it, send values for a command ID, read a given number of values for a
 * command ID, then close it.
 */
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
  public abstract class Connection
  {
    public abstract void Open();
    public abstract void SendData(Int64 commandId, IEnumerable<Int64> values);
    public abstract IEnumerable<Int64> ReadData(Int64 commandId, Int32 numValues);
    public abstract void Close();
  }
}
