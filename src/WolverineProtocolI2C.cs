/*
 * Adapts the SDA wire format to I2C mode by editing the string form of the bytes. Sending encodes
 * with WolverineCommsFormatter, then removes the character at index 5 and appends '0'. Reading
 * requests numValues plus three extra bytes. It then strips the first five and the last character
 * before turning the rest back into values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi
{
  public class WolverineProtocolI2C : WolverineProtocol
  {
    private const int AdditionalReadSizeBytes = 3;

    public override void SendData(Transport transport, long commandId, IEnumerable<long> values)
    {
      var encoded = Encode(commandId, values);
      transport.SendData(encoded);
    }

    public override IEnumerable<long> ReadData(Transport transport, long commandId, int numValues)
    {
      return Decode(transport.ReceiveData(numValues + AdditionalReadSizeBytes));
    } 

    public static IEnumerable<byte> FormatForI2CMode(IEnumerable<byte> sdaBytes)
    {
      var forI2CMode = new StringBuilder(ByteHelper.BytesToString(sdaBytes));
      // For example, a ten-character string "abcdefghij" becomes "abcdeghij" here and "abcdeghij0"
      // after the append. The input must have at least six characters, or Remove throws.
      forI2CMode.Remove(5, 1);
      forI2CMode.Append('0');
      return ByteHelper.StringToBytes(forI2CMode.ToString());
    }

    private static IEnumerable<byte> Encode(long commandId, IEnumerable<long> values)
    {
      return FormatForI2CMode(WolverineCommsFormatter.Encode(commandId, values));
    }

    private static IEnumerable<long> Decode(IEnumerable<byte> values)
    {
      var stringValues = ByteHelper.BytesToString(values);

      // Any reply shorter than six characters yields no values. Exactly six characters leaves an
      // empty string after the two removals below.
      if (string.IsNullOrEmpty(stringValues) || stringValues.Length < 6)
      {
        return new long[] { };
      }

      var toDecode = new StringBuilder(stringValues);
      toDecode.Remove(0, 5);
      toDecode.Remove(toDecode.Length - 1, 1);
      // Each decoded byte is widened to long to fit the protocol's value type.
      return ByteHelper.StringToBytes(toDecode.ToString()).Select(x => (long)x);
    }
  }
}
