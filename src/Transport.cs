/*
 * Defines the byte-level transport contract (open, send, receive a given number of bytes, close)
 * and an exception type that wraps any failure raised by a call.
 */
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    public abstract class Transport
    {
        public abstract void Open();

        public abstract void SendData(IEnumerable<byte> dataToSend);

        public abstract IEnumerable<byte> ReceiveData(int numBytesToRead);

        public abstract void Close();
    }

    public class TransportException : Exception
    {
        public TransportException()
        {
        }

        public TransportException(string message)
            : base(message)
        {
        }

        public TransportException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rethrows any exception from func as a TransportException whose message is "prefix:
        /// original message" and keeps the original as the inner exception; e.g. prefix "Open" and
        /// "port busy" gives "Open: port busy".
        /// </summary>
        public static T WrapAnyExceptions<T>(Func<T> func, string msgPrefix)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception ex)
            {
                throw new TransportException(msgPrefix + ": " + ex.Message, ex);
            }
        }

        public static void WrapAnyExceptions(Action action, string msgPrefix)
        {
            // Adapts the Action to the generic overload by returning a dummy value, so the
            // wrapping logic lives in one place.
            WrapAnyExceptions(() => { action.Invoke(); return 1; }, msgPrefix);
        }
    }
}
