/*
 * Exception thrown when a comms unlock fails, offering the three standard exception constructors.
 */
using System;

namespace TorreVik.Eulear.EulearApi
{
  public class CommsUnlockFailException : Exception
  {
    public CommsUnlockFailException() { }
    public CommsUnlockFailException(string message) : base(message) { }
    public CommsUnlockFailException(string message, Exception inner) : base(message, inner) { }
  }
}
