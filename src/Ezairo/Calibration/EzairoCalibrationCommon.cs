/*
 * Holds the calibration read and write command bases and the header constants. It builds a block
 * reader/writer from an action's connection agent, its DirectToEEPROM command history and those
 * two bases.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.Calibration
{
    using History;


    internal static class EzairoCalibrationCommon
    {
        private const int BaseWriteCalibrationCommand = 0x800041;
        private const int BaseReadCalibrationCommand = 0x800051;

        public const byte CalibrationDataVersion0 = 0;
        public const byte EndOfHeader = 0xFB;

        /// <summary>
        /// Each call creates a new reader/writer. The read base 0x800051 is passed before the write
        /// base 0x800041.
        /// </summary>
        public static EzairoReaderWriter16WordBlocksExtraDataStartBit12 CreateBlockReaderWriter(EulearActionParams eulearActionParams)
        {
            return new EzairoReaderWriter16WordBlocksExtraDataStartBit12(
                eulearActionParams.ConnectionAgent,
                eulearActionParams.CommandHistories[CommandHistoryIds.DirectToEEPROM],
                BaseReadCalibrationCommand,
                BaseWriteCalibrationCommand);
        }
    }
}
