/*
 * Base for loggers: subclasses decide per event type whether to log and how to write. Both
 * overloads check ShouldLog first, and the Func overload builds the message only when that returns
 * true.
 */
using System;

namespace TorreVik.Eulear.EulearApi
{
    public abstract class Logger
    {
        public void LogEvent(LogEventType logEventType, string message)
        {
            LogEvent(logEventType, () => message);
        }

        public void LogEvent(LogEventType logEventType, Func<string> messageCreator)
        {
            if (ShouldLog(logEventType))
            {
                DoLog(logEventType, messageCreator());
            }
        }

        protected abstract bool ShouldLog(LogEventType logEventType);

        protected abstract void DoLog(LogEventType logEventType, string message);
    }
}
