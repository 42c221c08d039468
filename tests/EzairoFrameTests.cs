/*
 * Checks the Ezairo frame: the last byte is the inverted sum of the bytes before it (1 gives 0xFE,
 * 6 gives 0xF9), Decode reads words low byte first, and a wrong checksum decodes to nothing.
 */
using System.Linq;
using TorreVik.Eulear.EulearApi.Ezairo;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    public class EzairoFrameTests
    {
        [Fact]
        public void FrameHoldsCountWordsAndInvertedSumChecksum()
        {
            Assert.Equal(new byte[] { 0x00, 0x01, 0x00, 0x00, 0xFE }, EzairoCommsFormatter.Encode(0x000001, new long[0]).ToArray());
            Assert.Equal(new long[] { 0x030201 }, EzairoCommsFormatter.Decode(new byte[] { 0x01, 0x02, 0x03, 0xF9 }));
            Assert.Empty(EzairoCommsFormatter.Decode(new byte[] { 0x01, 0x02, 0x03, 0xF8 }));
        }
    }
}
