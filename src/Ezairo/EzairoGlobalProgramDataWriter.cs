/*
 * Writes the startup delay in the same three-word layout that the reader reads, with the delay in
 * the third word.
 */
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoGlobalProgramDataWriter : GlobalProgramDataWriter
    {
        public override void WriteGlobalProgramData(ConnectionAgent connectionAgent, decimal startupDelaySeconds)
        {
            // Delays outside 0 to 999 seconds are rejected before anything is sent.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("StartupDelay", "seconds", startupDelaySeconds, 0.0m, 999.0m);
            // Scales to hundredths and rounds, so 1.5 seconds becomes 150, matching the reader's
            // division by 100.
            var startupDelayValue = (long) CommonMath.StandardRound(startupDelaySeconds * 100, 0);
            // Only the third word carries data; the first two are sent as zero.
            var dataToSend = new[] { 0L, 0L, startupDelayValue };
            connectionAgent.SendData(0x800061, dataToSend);
        }
    }
}
