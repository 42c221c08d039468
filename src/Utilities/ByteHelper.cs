using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Converts bytes to and from their string form: two upper-case hex characters per byte, with
    /// no separators, so 0x2B 0x12 becomes "2B12".
    /// </summary>
    public static class ByteHelper
    {
        public static string BytesToString(IEnumerable<byte> bytes)
        {
            return string.Concat(bytes.Select(x => x.ToString("X2")));
        }

        /// <summary>
        /// Reads the text two characters at a time; an odd last character is ignored.
        /// </summary>
        public static IEnumerable<byte> StringToBytes(string text)
        {
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToList();
        }
    }
}
