// Stand-in for the hearing aid, for running and testing the library without a device: the Ezairo
// packet server of EzairoServerPacketConnection (src/EzairoServerPacketConnection.cs,
// src/ServerPacketInterpreter.cs, src/ServerPacketSequenceGenerator.cs) over a SimulatedDevice.
//
// From the library, every packet is PacketPayloadLength bytes and words are 3 bytes big-endian.
// Outgoing: packet 0 is [sequence][packet count][command word][words...], later packets
// [sequence][words...]; a word never straddles packets, unused bytes are zero. A reset packet is
// [0][new sequence][zeros]. Incoming (what ReadPacketsAsync answers): packet 0 is [sequence][status
// word][data words...], later packets are data words from their first byte. The status word is the
// command id with bit 23 (executing) cleared, meaning ready, or 0x7FFFFF, meaning error (refused).
// After a reset the answer is [new sequence][ready]. Trailing zero words of a command cannot be told
// from padding, so they are dropped; a command whose words are all zero counts as carrying no data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorreVik.Eulear.EulearApi;

namespace TorreVik.Eulear.Stubs
{
    public class SimulatedServerPacketTransport : ServerPacketTransport
    {
        private const long RefusedStatus = 0x7FFFFF;

        private byte replySequence;
        private List<long> replyWords = new List<long>(); // status word, then data words

        public SimulatedServerPacketTransport(SimulatedDevice device, int packetPayloadLength = 64)
            : base(packetPayloadLength)
        {
            Device = device;
        }

        public SimulatedDevice Device { get; }

        public bool IsOpen { get; private set; }

        public override void Open()
        {
            IsOpen = true;
        }

        public override void Close()
        {
            IsOpen = false;
        }

        public override Task SendPacketsAsync(IReadOnlyList<IReadOnlyList<byte>> packets, CancellationToken cancellationToken)
        {
            ThrowIfClosed();
            var first = packets.FirstOrDefault();
            if (first == null || first.Count != PacketPayloadLength)
            {
                return Task.CompletedTask;
            }
            if (first[0] == 0)
            {
                // Reset: start again from the sequence the library gives.
                replySequence = first[1];
                replyWords = new List<long> { 0 };
                return Task.CompletedTask;
            }
            if (packets.Count != first[1] || packets.Any(p => p.Count != PacketPayloadLength || p[0] != first[0]))
            {
                return Task.CompletedTask; // incomplete transmission: the answer stays as it was
            }

            var words = packets.SelectMany((p, i) => Words(p, i == 0 ? 2 : 1)).ToList();
            // Words of all but the last packet are certain; the last packet holds at least one word.
            var certain = packets.Take(packets.Count - 1).Select((p, i) => Words(p, i == 0 ? 2 : 1).Count()).Sum() + 1;
            while (words.Count > certain && words[words.Count - 1] == 0)
            {
                words.RemoveAt(words.Count - 1);
            }

            var commandId = words[0];
            var accepted = Device.Send(commandId, words.Skip(1).ToList());
            replySequence = first[0];
            replyWords = new List<long> { accepted ? commandId & 0x7FFFFF : RefusedStatus };
            if (accepted)
            {
                replyWords.AddRange(Device.StoredWords(commandId));
            }
            return Task.CompletedTask;
        }

        public override Task<IReadOnlyList<IReadOnlyList<byte>>> ReadPacketsAsync(int skip, int take, CancellationToken cancellationToken)
        {
            ThrowIfClosed();
            IReadOnlyList<IReadOnlyList<byte>> packets = Enumerable.Range(skip, Math.Max(take, 0)).Select(ReplyPacket).ToArray();
            return Task.FromResult(packets);
        }

        /// <summary>Packet index of the answer; words beyond those the device holds are zero.</summary>
        private IReadOnlyList<byte> ReplyPacket(int index)
        {
            var packet = new byte[PacketPayloadLength];
            int start, firstWord, wordCount;
            if (index == 0)
            {
                packet[0] = replySequence;
                start = 1;
                firstWord = 0;
                wordCount = (PacketPayloadLength - 1) / 3;
            }
            else
            {
                start = 0;
                wordCount = PacketPayloadLength / 3;
                firstWord = (PacketPayloadLength - 1) / 3 + (index - 1) * wordCount;
            }
            for (var i = 0; i < wordCount && firstWord + i < replyWords.Count; i++)
            {
                var word = replyWords[firstWord + i];
                packet[start + 3 * i] = (byte)(word >> 16);
                packet[start + 3 * i + 1] = (byte)(word >> 8);
                packet[start + 3 * i + 2] = (byte)word;
            }
            return packet;
        }

        private static IEnumerable<long> Words(IReadOnlyList<byte> packet, int start)
        {
            for (var i = start; i + 3 <= packet.Count; i += 3)
            {
                yield return packet[i] << 16 | packet[i + 1] << 8 | packet[i + 2];
            }
        }

        private void ThrowIfClosed()
        {
            if (!IsOpen)
            {
                throw new TransportException("Simulated packet transport is not open");
            }
        }
    }
}
