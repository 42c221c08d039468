/*
 * Builds the block reader/writer shared by the telecoil calibration read and write actions. It
 * binds the device connection, the global-module RAM command history and this module's commands,
 * and holds the fixed-point format both actions use for the gain word.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.TelecoilCalibration
{
    internal class EzairoTelecoilCalibrationCommon
    {
        private const int TelecoilCalibrationReadCommand = 0x801812;
        private const int TelecoilCalibrationWriteCommand = 0x800812;

        internal static readonly FixedPointType fixedPointType = new FixedPointType(true, 7, 16);

        public static EzairoReaderWriter16WordBlocks CreateBlockReaderWriter(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandHistory commandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];
            // The constructor takes the write command before the read command; the tune-alert
            // actions pass theirs in the same order.
            return new EzairoReaderWriter16WordBlocks(18, connectionAgent, commandHistory, TelecoilCalibrationWriteCommand,
                                                      TelecoilCalibrationReadCommand);
        }
    }
}
