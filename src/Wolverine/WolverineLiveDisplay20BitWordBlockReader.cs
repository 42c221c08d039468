/*
 * Reads live-display data from the device. It sends a trigger command with no data, then reads as
 * many numbered 20-bit-word blocks as the requested word count needs. The blocks are unpacked and
 * joined, and the result is cut to the requested length.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine
{
    internal class WolverineLiveDisplay20BitWordBlockReader
    {
        public WolverineLiveDisplay20BitWordBlockReader(long liveDisplayReadCommandId, int num20BitWordsToRead)
        {
            LiveDisplayReadCommandId = liveDisplayReadCommandId;
            Num20BitWordsToRead = num20BitWordsToRead;
        }

        private long LiveDisplayReadCommandId { get; set; }
        private int Num20BitWordsToRead { get; set; }

        public IEnumerable<long> GetLiveDisplayWords(ConnectionAgent connectionAgent)
        {
            connectionAgent.SendData(LiveDisplayReadCommandId, new long[] {});
            // Ceiling division, so a request one word past a whole block reads one more block.
            int numBlocksToRead = (Num20BitWordsToRead + WolverineConstants.Num20BitWordsPerBlock - 1)/WolverineConstants.Num20BitWordsPerBlock;
            var words20Bit = new List<long>();
            for (int i = 1; i <= numBlocksToRead; i++)
            {
                // Blocks are numbered from 1 and placed in bits 9 and up. Example: block 1 gives
                // 0x43FD and block 2 gives 0x45FD.
                int commandForBlock = 0x41FD | (i << 9); 
                IEnumerable<long> encodedLiveDisplayWords = connectionAgent.ReadData(
                    commandForBlock, WolverineConstants.NumBytesPer20BitWordBlock);
                words20Bit.AddRange(Word20BitToBytes.Unpack(encodedLiveDisplayWords));
            }

            // Drops the words that pad out the last block.
            return words20Bit.Take(Num20BitWordsToRead);
        }
    }
}
