/*
 * Exception type with the three usual constructors: no arguments, a message, and a message with an
 * inner exception.
 */
using System;

namespace TorreVik.Eulear.EulearApi
{
	public class DspCommunicationsException : Exception
	{
		public DspCommunicationsException()
		{
		}

		public DspCommunicationsException(string message) : base(message)
		{
		}

		public DspCommunicationsException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
