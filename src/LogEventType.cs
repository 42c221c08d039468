/*
 * Severity levels for logged events, from Error through Warning to Verbose.
 */
namespace TorreVik.Eulear.EulearApi
{
    public enum LogEventType
    {
        Error, Warning, Verbose
    }
}
