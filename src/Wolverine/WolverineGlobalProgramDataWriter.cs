/*
 * Writes only the startup delay to the device's global program data. The delay must be between 0
 * and 999 seconds. It is rounded to whole milliseconds, packed as the third of three 20-bit words,
 * and sent with command 0x6C.
 */
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineGlobalProgramDataWriter : GlobalProgramDataWriter
    {
        public override void WriteGlobalProgramData(ConnectionAgent connectionAgent, decimal startupDelaySeconds)
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "StartupDelay", "seconds",
                startupDelaySeconds, 0m,
                999m);
            // Example: 2.5 seconds becomes 2500 ms.
            long startupDelayMilliseconds = (long)CommonMath.StandardRound(
                startupDelaySeconds*1000, 0);

            // The layout matches the reader's word 2. The first two words are sent as zero.
            var d = new long[3] {0, 0, startupDelayMilliseconds};
            var converted = Word20BitToBytes.Pack(d);
            connectionAgent.SendData(0x6C, converted);
        }
    }
}
