/*
 * Holds the pieces both calibration actions must share. These are the read and write command
 * bytes, the version and end-of-header markers, and the rule for which calibration ids hold two
 * 8-bit values per word. Both actions build their block reader-writer here, so reads and writes go
 * through the same commands and the DirectToEEPROM command history.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.Calibration
{
    internal static class WolverineCalibrationCommon
    {
        public const int ReadBaseCommand = 0x4C; //76
        public const int WriteBaseCommand = 0x3C;

        /// <summary>
        /// Expected in the high byte of calibration word 0. The write action sets it through
        /// 0x8000, and the read action rejects data without it.
        /// </summary>
        public const int Version2Identifier = 0x80;
        /// <summary>
        /// Value in the high byte of the last compressed header word; the read action checks it to
        /// confirm the header length.
        /// </summary>
        public const int EndOfHeaderIdentifier = 251;


        public static WolverineReaderWriter32ByteBlocksExtraDataStartBit8 CreateBlockReaderWriter(
            ConnectionAgent connectionAgent, CommandHistories commandHistories)
        {
            return new WolverineReaderWriter32ByteBlocksExtraDataStartBit8(connectionAgent,
                commandHistories[CommandHistoryIds.DirectToEEPROM], ReadBaseCommand, WriteBaseCommand);
        }

        /// <summary>
        /// Ids 1 and 2 are packed two signed 8-bit values per 16-bit word. Every other id keeps one
        /// signed 16-bit value per word.
        /// </summary>
        public static bool CalIdUsesCompressesData(int calId)
        {
            return calId == 1 || calId == 2;
        }
    }
}
