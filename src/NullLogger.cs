/*
 * Logger that discards everything: ShouldLog returns false, so message creators are never invoked
 * and DoLog is never reached.
 */
namespace TorreVik.Eulear.EulearApi
{
    class NullLogger : Logger
    {
        protected override bool ShouldLog(LogEventType logEventType)
        {
            return false;
        }

        protected override void DoLog(LogEventType logEventType, string message)
        {
        }
    }
}
