/*
 * Builds Voyageur frames from a 3-byte preamble. A command with no values uses the short type 0xF.
 * A command with values uses the long type 0x7, and each value, truncated to a byte, is appended
 * after the preamble. Replies are read as numValues + 3 bytes and decoded with
 * WolverineCommsFormatter.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
  internal class WolverineProtocolVoyageur : WolverineProtocol
  {
    private const int VoyageurShortCommand = 0xF;
    private const int VoyageurLongCommand = 0x7;

    public override void SendData(Transport transport, long commandId, IEnumerable<long> values)
    {
      var data = !values.Any() ? GenerateShortCommand(commandId) : GenerateLongCommand(commandId, values);
      transport.SendData(data);
    }

    public override IEnumerable<long> ReadData(Transport transport, long commandId, int numValues)
    {
      return WolverineCommsFormatter.Decode(transport.ReceiveData(numValues + 3));
    }

    private IEnumerable<byte> GenerateShortCommand(long commandId)
    {
      return GeneratePreamble(commandId, VoyageurShortCommand);
    }

    private IEnumerable<byte> GenerateLongCommand(long commandId, IEnumerable<long> values)
    {
      return GeneratePreamble(commandId, VoyageurLongCommand).Concat(values.Select(x => (byte)x));
    }

    private IEnumerable<byte> GeneratePreamble(long commandId, int commandType)
    {
      // The short-command constant doubles as the bit count 15, matching the 0x7FFF mask. For
      // example, commandId 1 reverses to 0x4000.
      int commandReversed = ReverseBits(((int)commandId) & 0x7FFF, VoyageurShortCommand);
      // The 15 reversed bits fill bits 4–18, the type fills bits 19–23 and the low nibble is 0xB.
      // Short commandId 1 gives 0x780000 | 0x40000 | 0xB = 0x7C000B, sent as bytes 0x7C, 0x00,
      // 0x0B.
      int toOutput = ((commandType & 0x1F) << 19) | (commandReversed << 4) | 0xB;
      return new[] { (byte)((toOutput & 0xFF0000) >> 16), 
                     (byte)((toOutput & 0xFF00) >> 8), 
                     (byte)(toOutput & 0xFF) };
    }

    /// <summary>
    /// Each pass moves the lowest remaining input bit into the result from the right, so 0b001 over
    /// three bits becomes 0b100. Input bits above bitCount are ignored.
    /// </summary>
    private static int ReverseBits(int toReverse, int bitCount)
    {
      int reversed = 0;
      for (int i = 0; i < bitCount; ++i)
      {
        reversed <<= 1;
        reversed |= toReverse & 0x01;
        toReverse >>= 1;
      }

      return reversed;
    }
  }
}
