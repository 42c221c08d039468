/*
 * Wraps the system clock and a blocking sleep in virtual members that a subclass can override, and
 * checks deadlines against that clock.
 */
using System;
using System.Threading.Tasks;

namespace TorreVik.Eulear.EulearApi
{
    public class TimeServices
    {
        public virtual DateTime Now
        { 
            get 
            { 
                return DateTime.Now; 
            } 
        }

        /// <summary>
        /// Uses Now, so an overridden clock also drives the timeout; "timed out" is appended with
        /// no separator, so the prefix must supply its own.
        /// </summary>
        public void ThrowIfNowTimedOut(DateTime timeoutAt, string msgPrefix)
        {
            if (Now > timeoutAt)
            {
                throw new TimeoutException(msgPrefix + "timed out");
            }
        }

        public virtual void Sleep(TimeSpan timeout)
        {
            Task.Delay(timeout).Wait();
        }
    }
}
