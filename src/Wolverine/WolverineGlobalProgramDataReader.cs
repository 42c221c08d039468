/*
 * Reads the global program data with command 0x7C, requesting 8 values. It unpacks them into
 * 20-bit words and uses the first three as power source, selected program and startup delay. The
 * delay is converted from milliseconds to seconds.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineGlobalProgramDataReader : GlobalProgramDataReader
    {
        public override GlobalProgramDataInfo ReadGlobalProgramData(ConnectionAgent connectionAgent)
        {
            IEnumerable<long> data = connectionAgent.ReadData(0x7C, 8);
            System.Collections.Generic.List<long> unpacked = Word20BitToBytes.Unpack(data).ToList();
            var powerSource = (int) unpacked[0];
            // The device numbers programs from 1, so one is subtracted to get a 0-based index.
            var programSelect = (int) unpacked[1] - 1;
            var startupDelay = (decimal) unpacked[2];

            // Example: a stored delay of 2500 ms becomes 2.5 seconds.
            return new GlobalProgramDataInfo(powerSource, 
                programSelect, startupDelay/1000);
        }
    }
}
