using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// A ServerPacketInterpreter instants transforms streams of server commands and responses to packets, and back.
    /// </summary>
    /// <remarks>
    /// Protocol description:
    ///
    /// Words are 24 bits and are transmitted big-endian, three bytes per word.
    /// 
    /// Outgoing packets: the first byte of every packet is the sequence identifier. The second byte of the first
    /// packet holds the total packet count, followed by the command word; all further words follow directly.
    /// Follow-up packets carry further words after their sequence byte. Commands must have the high bit set.
    /// 
    /// Incoming packets: the first byte is the sequence identifier. The following byte tells whether the device
    /// is still executing a command (0x80 and up), is ready for the next command, or reports an error
    /// (0x7F followed by 0xFF 0xFF).
    /// </remarks>
    internal class ServerPacketInterpreter
    {
        #region Fields and Creation

        private const int BytesPerWord = 3;

        private const int MinimumPacketLength = 2 + BytesPerWord;

        private readonly int packetByteCount;

        public ServerPacketInterpreter(int packetByteCount)
        {
            if (packetByteCount < ServerPacketInterpreter.MinimumPacketLength)
            {
                throw new ArgumentException("Requested packet size is too small for one word");
            }
            this.packetByteCount = packetByteCount;
        }

        #endregion

        public IReadOnlyList<IReadOnlyList<byte>> CreatePackets(byte sequence, long commandId, IEnumerable<long> values)
        {
            // 0 is reserved because CheckState treats a leading 0 as an incomplete transmission;
            // 255 is outside the generator's 1-254 range.
            if (sequence == 0 || sequence == 255)
            {
                throw new ArgumentOutOfRangeException("Specified sequence is not a valid sequence identifier");
            }
            if ((commandId & 0x800000) == 0)
            {
                throw new ArgumentException("Specified command has the high bit unset");
            }
            if (commandId == 0x7FFFFF)
            {
                throw new ArgumentException("Specified command is the reserved error identifier");
            }

            var wordStream = Enumerable.Concat(commandId.Yield(), values);
            var packets = Yield(wordStream, sequence).ToList();
            // The count byte is filled in only after every packet has been built, because the
            // first packet cannot know the total beforehand. It is a single byte, so more than 255
            // packets would wrap.
            packets[0][1] = (byte) packets.Count;

            return packets;
        }

        public PacketServerState CheckState(byte expectedSequence, byte? previousSequence, IReadOnlyList<byte> packet)
        {
            // A zero sequence byte is not valid for an outgoing sequence, so the reply is not
            // there yet.
            if (packet.First() == 0)
            {
                return PacketServerState.IncompleteTransmission;
            }
            // A reply that still carries the previous sequence has not been updated for the
            // current command.
            if (packet.First() == previousSequence && previousSequence.HasValue)
            {
                return PacketServerState.IncompleteTransmission;
            }
            if (packet.First() != expectedSequence)
            {
                return PacketServerState.Desynchronised;
            }

            var b = packet.ElementAt(1);
            if (b >= 0x80)
            {
                return PacketServerState.ExecutingCommand;
            }
            // 0x7F is the only ambiguous status byte: it is an error only when followed by 0xFF
            // 0xFF, otherwise it means ready.
            if (b < 0x7f)
            {
                return PacketServerState.ReadyForNextCommand;
            }
            return packet.ElementAt(2) == 0xff && packet.ElementAt(3) == 0xff 
                ? PacketServerState.ErrorExecutingCommand
                : PacketServerState.ReadyForNextCommand;
        }

        /// <summary>
        /// Byte 0 stays 0, which no valid sequence uses, and byte 1 carries the new starting
        /// sequence.
        /// </summary>
        public IReadOnlyList<byte> CreateResetPacket(byte initialSequence)
        {
            var packet = new byte[packetByteCount];
            packet[1] = initialSequence;
            return packet;
        }

        public int GetRequiredReadCount(int dataWordCount)
        {
            if (dataWordCount < 0)
            {
                throw new ArgumentOutOfRangeException("dataWordCount");
            }
            var totalWordCount = 1 + dataWordCount;
            // Example with 64-byte packets: the first packet holds (64-1)/3 = 21 words. 30 data
            // words make 31 in total, leaving 10 words; ceil(10/21) = 1, so 2
            // packets.
            var wordsInFirstPacket = (packetByteCount - 1) / BytesPerWord;

            var remainingWordCount = totalWordCount - wordsInFirstPacket;
            // A follow-up packet holds packetByteCount/3 whole words, as no word is split across
            // packets. When everything fits in the first packet, the remainder is 0 or negative,
            // which gives 0 or fewer extra packets.
            var remainingPacketCount = (int) Math.Ceiling((double) remainingWordCount/(packetByteCount/BytesPerWord));
            var totalPacketCount = 1 + remainingPacketCount;
            return totalPacketCount;
        }

        /// <summary>
        /// Bytes are grouped in threes and combined big-endian. A trailing group shorter than three
        /// bytes is dropped, so leftover padding yields no word.
        /// </summary>
        private static IEnumerable<long> YieldBigEndianWords(IEnumerable<byte> bytes)
        {
            return bytes.Select((value, index) => new {value, index})
                        .GroupBy(t => t.index/3)
                        .Select(group => group.Aggregate(Tuple.Create(0L, false), (prev, cur) => Tuple.Create((prev.Item1 << 8) | cur.value, (cur.index) % 3 == 2)))
                        .Where(wordPairs => wordPairs.Item2)
                        .Select(wordPairs => wordPairs.Item1);
        }

        /// <summary>
        /// Converts packets to data.
        /// </summary>
        /// <param name="packets">The packets to convert to data</param>
        /// <param name="yieldCommandWord">If true, return the command at the start of the packet as well</param>
        /// <param name="dataWordCount">The number of words to read</param>
        /// <returns>Data that is contained in the packets</returns>
        /// <exception cref="ArgumentNullException">packets is null</exception>
        /// <exception cref="ArgumentException">Packet collection does not contain enough data</exception>
        /// <remarks>
        /// In the first packet the sequence byte is skipped, and the command word as well unless it is requested.
        /// Follow-up packets are read as a whole.
        /// </remarks>
        public IEnumerable<long> ReadDataFromPackets(IReadOnlyCollection<IReadOnlyList<byte>> packets, bool yieldCommandWord, int dataWordCount)
        {
            if (packets == null)
            {
                throw new ArgumentNullException("packets");
            }
            if (packets.Count < this.GetRequiredReadCount(dataWordCount))
            {
                throw new ArgumentException("Packet collection is too short to yield the requested amount of data");
            }

            // Skips the sequence byte, plus the 3-byte command word unless it is wanted. The
            // packet-count byte is not skipped here.
            var firstPacketSkipCount = 1 + (yieldCommandWord ? 0 : 1) * BytesPerWord;
            var oldWordCount = dataWordCount + (yieldCommandWord ? 1 : 0);
            // Follow-up packets are decoded from their first byte, so the sequence byte is read as
            // part of a word.
            var data = packets.Select((packet, index) => (index == 0) ? packet.Skip(firstPacketSkipCount) : packet)
                              .SelectMany(YieldBigEndianWords)
                              .Take(oldWordCount);

            return data;
        }

        private IEnumerable<byte[]> Yield(IEnumerable<long> wordStream, byte sequence)
        {
            var isFirstPacket = true;
            var packetPayload = default(byte[]);
            var index = 0;

            foreach (var word in wordStream)
            {
                // A word is never split across packets; any bytes left at the end of a packet stay
                // zero.
                if (index + BytesPerWord > packetByteCount)
                {
                    yield return packetPayload;
                    packetPayload = null;
                }

                if (packetPayload == null)
                {
                    packetPayload = new byte[packetByteCount];
                    packetPayload[0] = sequence;
                    if (isFirstPacket)
                    {
                        // Leave blank space for the packet count
                        index = 2;
                        isFirstPacket = false;
                    }
                    else
                    {
                        // Skip the sequence byte
                        index = 1;
                    }
                }

                index = YieldWord(word, packetPayload, index);
            }

            if (packetPayload != null)
            {
                yield return packetPayload;
            }
        } 

        internal static int YieldWord(long value, byte[] destination, int startIndex)
        {
            // Only the low 24 bits of the value are written, most significant byte first.
            destination[startIndex] = (byte) (value >> 16);
            destination[startIndex + 1] = (byte) (value >> 8);
            destination[startIndex + 2] = (byte) value;

            return startIndex + BytesPerWord;
        }
    }
}
