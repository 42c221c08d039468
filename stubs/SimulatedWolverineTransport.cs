// Stand-in for the hearing aid, for running and testing the library without a device: the
// Wolverine/Voyageur frame wire of WolverineConnection with WolverineProtocolSda, WolverineProtocolI2C
// or (through VoyageurConnection) WolverineProtocolVoyageur, over a SimulatedDevice
// (src/WolverineConnection.cs, src/WolverineProtocol*.cs, src/WolverineCommsFormatter.cs).
//
// From the library: a frame is a 3-byte preamble, then nothing (a bare command, sent before every
// read) or the 32 data bytes of a command with data. Sda preamble: [(id & 0xF) - 9 + offset,
// (id >> 8) & 0xFF, (id & 0xF0) + 11], offset 0x10 bare, 0x30 with data. Voyageur preamble: the 24
// bits type << 19 | bitreverse15(id & 0x7FFF) << 4 | 0xB, type 0xF bare, 0x7 with data. I2C is the
// Sda frame as hex digits with digit 5 (the preamble's low 'B') removed and a '0' digit appended.
// A read answers ReceiveData(n) with n bytes: a 3-byte preamble (the library skips it; here the
// preamble of the read) and n - 3 data bytes, in I2C form reshaped as above. A locked device ignores
// commands other than the unlock command and answers reads with zeros.
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi;

namespace TorreVik.Eulear.Stubs
{
    public enum WolverineWire
    {
        Sda,
        I2C,
        Voyageur
    }

    public class SimulatedWolverineTransport : Transport
    {
        private const int PreambleBytes = 3;

        private long lastCommandId = -1;
        private byte[] lastPreamble = new byte[PreambleBytes];

        public SimulatedWolverineTransport(SimulatedDevice device, WolverineWire wire)
        {
            Device = device;
            Wire = wire;
        }

        public SimulatedDevice Device { get; }

        public WolverineWire Wire { get; }

        public bool IsOpen { get; private set; }

        public override void Open()
        {
            IsOpen = true;
        }

        public override void Close()
        {
            IsOpen = false;
        }

        public override void SendData(IEnumerable<byte> dataToSend)
        {
            ThrowIfClosed();
            var bytes = dataToSend.ToList();
            if (Wire == WolverineWire.I2C && bytes.Count >= PreambleBytes)
            {
                var digits = Nibbles(bytes);
                digits.Insert(5, 0xB);
                digits.RemoveAt(digits.Count - 1);
                bytes = Bytes(digits);
            }
            if (bytes.Count < PreambleBytes)
            {
                return; // not a frame
            }

            var hasData = bytes.Count > PreambleBytes;
            long commandId;
            if (Wire == WolverineWire.Voyageur)
            {
                var preamble = bytes[0] << 16 | bytes[1] << 8 | bytes[2];
                commandId = ReverseBits((preamble >> 4) & 0x7FFF, 15);
            }
            else
            {
                var offset = hasData ? 0x30 : 0x10;
                commandId = (bytes[1] << 8) | ((bytes[2] - 11) & 0xF0) | ((bytes[0] - offset + 9) & 0x0F);
            }

            lastPreamble = bytes.Take(PreambleBytes).ToArray();
            lastCommandId = commandId;
            Device.Send(commandId, bytes.Skip(PreambleBytes).Select(b => (long)b).ToList());
        }

        public override IEnumerable<byte> ReceiveData(int numBytesToRead)
        {
            ThrowIfClosed();
            if (numBytesToRead < PreambleBytes)
            {
                return new byte[0];
            }
            var answer = lastPreamble.Concat(Device.Read(lastCommandId, numBytesToRead - PreambleBytes).Select(w => (byte)w)).ToList();
            if (Wire == WolverineWire.I2C)
            {
                var digits = Nibbles(answer);
                digits.RemoveAt(5);
                digits.Add(0);
                answer = Bytes(digits);
            }
            return answer;
        }

        private static List<int> Nibbles(IEnumerable<byte> bytes) => bytes.SelectMany(b => new[] { b >> 4, b & 0xF }).ToList();

        private static List<byte> Bytes(IReadOnlyList<int> nibbles) =>
            Enumerable.Range(0, nibbles.Count / 2).Select(i => (byte)(nibbles[2 * i] << 4 | nibbles[2 * i + 1])).ToList();

        private static int ReverseBits(int value, int bitCount)
        {
            var reversed = 0;
            for (var i = 0; i < bitCount; i++)
            {
                reversed = reversed << 1 | (value & 1);
                value >>= 1;
            }
            return reversed;
        }

        private void ThrowIfClosed()
        {
            if (!IsOpen)
            {
                throw new TransportException("Simulated Wolverine transport is not open");
            }
        }
    }
}
