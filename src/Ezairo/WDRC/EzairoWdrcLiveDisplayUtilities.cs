/*
 * Shared helpers for the WDRC live display actions: retarget action parameters to one program,
 * read that program's active channel count and channel start bins, and read packed device data.
 * ReadDecompressAndSignExtend reads words through the connection agent, splits each word into two
 * 12-bit fields placed in the upper bits of a 24-bit value, then converts each value with the
 * S23F0 fixed point type.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.WDRC
{
    using System.Collections.Generic;
    using System.Linq;

    using TorreVik.Eulear.EulearApi.PropertyItems;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
    using TorreVik.Eulear.Utilities;

    /// <summary>
    /// A class for common methods for the EzairoWdrc live display actions.
    /// </summary>
    internal static class EzairoWdrcLiveDisplayUtilities
    {
        public static EulearActionParams CloneEulearActionParamsForProgramToUse(EulearActionParams originalEulearActionParams, string programIndexString, int maxNumPrograms)
        {
            // Program info is built from the argument named by programIndexString, bounded by
            // maxNumPrograms; the returned copy acts on that program's group instead of the
            // original property.
            var programInfo = originalEulearActionParams.CreateProgramInfo(programIndexString, maxNumPrograms);

            return originalEulearActionParams.CopyWithNewPropertyToActOn(programInfo.ProgramGroup);
        }

        public static int GetNumberOfActiveWdrcChannels(PropertyItem programGroup)
        {
            var channelsPropertyItemInterpreter = new ChannelsPropertyItemInterpreter(
                (PropertyGroup)programGroup[PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule],
                    PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels,
                    PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels,
                    PropertyItemIds.WDRC.WdrcPropertyItemIds.StartBin);

            return channelsPropertyItemInterpreter.NumberOfActiveChannels;
        }

        public static IEnumerable<int> GetChannelStartBins(PropertyItem programGroup)
        {
            var channelsPropertyItemInterpreter = new ChannelsPropertyItemInterpreter(
                (PropertyGroup)programGroup[PropertyItemIds.WDRC.WdrcPropertyItemIds.WdrcModule],
                    PropertyItemIds.WDRC.WdrcPropertyItemIds.NumberOfActiveChannels,
                    PropertyItemIds.WDRC.WdrcPropertyItemIds.Channels,
                    PropertyItemIds.WDRC.WdrcPropertyItemIds.StartBin);

            return channelsPropertyItemInterpreter.ActiveChannelStartBins;
        }

        public static bool IsOddNumber(int num)
        {
            return num % 2 != 0;
        }

        public static IEnumerable<int> ReadDecompressAndSignExtend(ConnectionAgent connectionAgent, int commandId, int numValues)
        {
            // Each word carries two values, so this rounds up: 12 values need 6 words, while 5
            // values need 3 words and return 6 values, one more than asked.
            int numToRead = (numValues + 1) / 2;

            return DecompressReadData(connectionAgent.ReadData(commandId, numToRead))
                .Select(x => (int)FixedPointType.S23F0.FixedPointToDecimal(x));
        }

        private static IEnumerable<int> DecompressReadData(IEnumerable<long> readData)
        {
            // The low field comes first: the word 0x00ABC123 yields 0x123000 and then 0xABC000,
            // and the lowest 12 bits of both results are zero.
            return readData.Select(
                x => new[]
                         {
                             ((int)x & 0x00000FFF) << 12,
                             ((int)x & 0x00FFF000) << 0
                         }).SelectMany(x => x);
        }
    }
}
