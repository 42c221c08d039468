/*
 * Logger that records nothing: ShouldLog returns false for every event type, DoLog is empty and
 * the logger name is ignored.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal class TraceSourceLogger : Logger
    {
        public TraceSourceLogger(string loggerName)
        {
        }

        protected override bool ShouldLog(LogEventType logEventType)
        {
            return false;
        }

        protected override void DoLog(LogEventType logEventType, string message)
        {
        }
    }
}
