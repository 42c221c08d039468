/*
 * Abstract sink that writes the global startup delay, in seconds, to a device through the
 * connection agent.
 */
namespace TorreVik.Eulear.EulearApi
{
    abstract class GlobalProgramDataWriter
    {
        public abstract void WriteGlobalProgramData(ConnectionAgent connectionAgent, decimal startupDelaySeconds);
    }
}
