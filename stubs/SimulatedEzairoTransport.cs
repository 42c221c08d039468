// Stand-in for the hearing aid, for running and testing the library without a device: the Ezairo
// frame wire of EzairoConnection (src/Ezairo/EzairoConnection.cs, src/Ezairo/EzairoCommsFormatter.cs)
// over a SimulatedDevice.
//
// From the library: a command frame is [data word count][command id][data words][checksum], words as
// 3 bytes little-endian, checksum = inverted low byte of the sum of the bytes before it. A read
// request is the two bytes [0x80 | (n-1)][its complement]. Every reply is words (3 bytes
// little-endian) and a checksum, with no count byte. After a command the connection reads one status
// word; after a read request it reads n words: the status word, then n-1 data words. The status word
// is the command id with bit 23 (pending) cleared, or 0x7FFFFF when the command is refused.
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi;

namespace TorreVik.Eulear.Stubs
{
    public class SimulatedEzairoTransport : Transport
    {
        private const long RefusedStatus = 0x7FFFFF;

        private readonly List<byte> reply = new List<byte>();
        private long lastCommandId;
        private long lastStatus = RefusedStatus;

        public SimulatedEzairoTransport(SimulatedDevice device)
        {
            Device = device;
        }

        public SimulatedDevice Device { get; }

        public bool IsOpen { get; private set; }

        public override void Open()
        {
            IsOpen = true;
            reply.Clear();
        }

        public override void Close()
        {
            IsOpen = false;
            reply.Clear();
        }

        public override void SendData(IEnumerable<byte> dataToSend)
        {
            ThrowIfClosed();
            var bytes = dataToSend.ToList();
            reply.Clear();

            if (bytes.Count == 2 && (bytes[0] & 0x80) != 0 && bytes[1] == (byte)(bytes[0] ^ 0xFF))
            {
                var wordCount = (bytes[0] & 0x7F) + 1;
                var data = Device.Read(lastCommandId, wordCount - 1);
                reply.AddRange(Frame(new[] { lastStatus }.Concat(data)));
                return;
            }

            // [count][id: 3][count words: 3 each][checksum]
            if (bytes.Count < 5 || bytes.Count != 5 + 3 * bytes[0] || Checksum(bytes.Take(bytes.Count - 1)) != bytes.Last())
            {
                return; // not a frame: no answer, as a device that did not understand it
            }
            var words = Enumerable.Range(0, bytes[0] + 1)
                                  .Select(i => (long)(bytes[1 + 3 * i] | bytes[2 + 3 * i] << 8 | bytes[3 + 3 * i] << 16))
                                  .ToList();
            lastCommandId = words[0];
            lastStatus = Device.Send(lastCommandId, words.Skip(1).ToList()) ? lastCommandId & 0x7FFFFF : RefusedStatus;
            reply.AddRange(Frame(new[] { lastStatus }));
        }

        public override IEnumerable<byte> ReceiveData(int numBytesToRead)
        {
            ThrowIfClosed();
            var answer = reply.Take(numBytesToRead).ToList();
            reply.RemoveRange(0, answer.Count);
            return answer;
        }

        private static IEnumerable<byte> Frame(IEnumerable<long> words)
        {
            var bytes = words.SelectMany(w => new[] { (byte)w, (byte)(w >> 8), (byte)(w >> 16) }).ToList();
            bytes.Add(Checksum(bytes));
            return bytes;
        }

        private static byte Checksum(IEnumerable<byte> bytes) => (byte)((bytes.Sum(b => b) & 0xFF) ^ 0xFF);

        private void ThrowIfClosed()
        {
            if (!IsOpen)
            {
                throw new TransportException("Simulated Ezairo transport is not open");
            }
        }
    }
}
