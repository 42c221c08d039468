/*
 * Holds the rocker-switch command ids, mode words and threshold word shared by the read and write
 * actions, plus the one factory both actions use to reach the device. The mode words and the
 * special threshold must agree with the mapping in the write action and the decoding in the read
 * action.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.RockerSwitch
{
    using TorreVik.Eulear.EulearApi.History;

    internal static class EzairoRockerSwitchCommon
    {
        /// <summary>
        /// Read and write use separate base commands, and both go to the same block reader/writer.
        /// </summary>
        public const int EzairoRockerSwitchReadCommandId = 0x8011A2;

        public const int EzairoRockerSwitchWriteCommandId = 0x8001A2;

        /// <summary>
        /// Mode words 0, 1 and 2 are stored in the second word of the block.
        /// </summary>
        public const long ModeWordShortPressVolumeLongPressProgram = 0;

        /// <summary>
        /// Mode word 1 is also used for ShortPressProgram. That mode is told apart only by the
        /// special threshold below.
        /// </summary>
        public const long ModeWordShortPressProgramLongPressVolume = 1;

        public const long ModeWordShortPressVolumeLongPressReleaseProgram = 2;

        /// <summary>
        /// Equal to 0x7FFFFF. The write action stores it as the threshold for ShortPressProgram,
        /// and the read action maps it back to that mode when the mode word is 1.
        /// </summary>
        public const long SpecialCaseThresholdWordForProgramOnlyMode = 8388607;

        public static EzairoReaderWriter16WordBlocks CreateBlockReaderWriter(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;
            // Both actions go through the global-module RAM command history.
            var globalModuleCommandHistory = eulearActionParams.CommandHistories[CommandHistoryIds.GlobalModuleRAM];

            // Both the read and write actions use this one configuration, so the block id start bit and
            // command ids must stay matched to the device.
            return new EzairoReaderWriter16WordBlocks(
                blockIdStartBit: 18,
                connectionAgent: connectionAgent,
                commandHistory: globalModuleCommandHistory,
                baseWriteCommand: EzairoRockerSwitchWriteCommandId,
                baseReadCommand: EzairoRockerSwitchReadCommandId);

        }
    }
}
