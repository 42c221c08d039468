/*
 * Public exception type with only the three standard constructors and no extra data or behaviour.
 */
using System;

namespace TorreVik.Eulear.EulearApi
{
  public class CommunicationsDesyncException : Exception
  {
    public CommunicationsDesyncException() { }
    public CommunicationsDesyncException(string message) : base(message) { }
    public CommunicationsDesyncException(string message, Exception inner) : base(message, inner) { }
  }
}
