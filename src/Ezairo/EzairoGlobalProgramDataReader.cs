/*
 * Reads the three global program data words in one call and converts them into a
 * GlobalProgramDataInfo.
 */
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoGlobalProgramDataReader : GlobalProgramDataReader
    {
        public override GlobalProgramDataInfo ReadGlobalProgramData(ConnectionAgent connectionAgent)
        {
            var vals = connectionAgent.ReadData(0x800071, 3).ToArray();
            var activeProgs = (int) vals[0];
            // Only this word goes through the S23F0 fixed-point conversion before it is cast to
            // int; the other two words are used as raw integers.
            var upSampleFactor = (int) FixedPointType.S23F0.FixedPointToDecimal(vals[1]);
            var startupDelayVal = (decimal) vals[2];
            // The startup delay is stored in hundredths of a second, so a raw 250 becomes 2.50
            // seconds.
            return new GlobalProgramDataInfo(activeProgs, upSampleFactor, startupDelayVal / 100.0m);
        }
    }
}
