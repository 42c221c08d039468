/*
 * Abstract source of global program data, read from a device through the given connection agent.
 */
namespace TorreVik.Eulear.EulearApi
{
    abstract class GlobalProgramDataReader
    {
        public abstract GlobalProgramDataInfo ReadGlobalProgramData(ConnectionAgent connectionAgent);
    }
}
