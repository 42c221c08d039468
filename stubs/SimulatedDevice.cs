// Stand-in for the hearing aid, for running and testing the library without a device: a memory of
// words keyed by command id, loaded from a device text file. It is not the device and knows none of
// its commands; it answers only from its memory. The wire-format stand-ins (Simulated*Transport)
// decode what the library's connections send and call Send and Read here.
//
// Device file format:
//   # a comment runs to the end of the line; blank lines are ignored
//   unlock <commandId> <word> <word> ...   the unlock command and the exact words that unlock the device
//   <commandId> <word> <word> ...          words stored under that command id (repeated ids append)
// Numbers are hex with a 0x prefix, or decimal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TorreVik.Eulear.Stubs
{
    /// <summary>A command the device received: its id and the words it carried (empty for a read).</summary>
    public record ReceivedCommand(long CommandId, IReadOnlyList<long> Words)
    {
        public override string ToString() =>
            $"0x{CommandId:X6}: {string.Join(" ", Words.Select(w => $"0x{w:X}"))}";
    }

    public class SimulatedDevice
    {
        private readonly Dictionary<long, List<long>> memory = new Dictionary<long, List<long>>();
        private readonly List<ReceivedCommand> received = new List<ReceivedCommand>();

        /// <summary>The command that unlocks the device, and the words it must carry.</summary>
        public long UnlockCommandId { get; private set; }
        public IReadOnlyList<long> UnlockWords { get; private set; } = new long[0];

        /// <summary>False until a send to the unlock command carries the unlock words.</summary>
        public bool IsUnlocked { get; private set; }

        /// <summary>Every command received, in order (refused ones too).</summary>
        public IReadOnlyList<ReceivedCommand> Received => received;

        public static SimulatedDevice Load(string path) => Parse(File.ReadAllText(path));

        public static SimulatedDevice Parse(string text)
        {
            var device = new SimulatedDevice();
            var hasUnlock = false;
            var lineNumber = 0;
            foreach (var rawLine in text.Split('\n'))
            {
                lineNumber++;
                var hash = rawLine.IndexOf('#');
                var line = hash >= 0 ? rawLine.Substring(0, hash) : rawLine;
                var fields = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                {
                    continue;
                }
                var isUnlock = fields[0] == "unlock";
                var numbers = fields.Skip(isUnlock ? 1 : 0).Select(f => ParseNumber(f, lineNumber)).ToList();
                if (numbers.Count == 0)
                {
                    throw new FormatException($"Device file line {lineNumber}: 'unlock' needs a command id");
                }
                if (isUnlock)
                {
                    device.UnlockCommandId = numbers[0];
                    device.UnlockWords = numbers.Skip(1).ToArray();
                    hasUnlock = true;
                }
                else
                {
                    device.Stored(numbers[0]).AddRange(numbers.Skip(1));
                }
            }
            if (!hasUnlock)
            {
                throw new FormatException("Device file has no 'unlock' line");
            }
            return device;
        }

        private static long ParseNumber(string field, int lineNumber)
        {
            var ok = field.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.TryParse(field.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value)
                : long.TryParse(field, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
            if (!ok)
            {
                throw new FormatException($"Device file line {lineNumber}: '{field}' is not a number");
            }
            return value;
        }

        private List<long> Stored(long commandId)
        {
            if (!memory.TryGetValue(commandId, out var words))
            {
                words = new List<long>();
                memory[commandId] = words;
            }
            return words;
        }

        /// <summary>The words now stored under commandId (a copy; empty if none).</summary>
        public IReadOnlyList<long> StoredWords(long commandId) =>
            memory.TryGetValue(commandId, out var words) ? words.ToArray() : new long[0];

        /// <summary>
        /// A command from the library: recorded in Received; words (if any) replace those stored
        /// under commandId. A send to the unlock command is always accepted and leaves the device
        /// unlocked exactly when its words are the unlock words (trailing zero words aside, since
        /// the framings pad or drop them). Any other command on a locked device is refused: nothing
        /// is stored and false is returned, for the wire format to answer as a locked device does.
        /// </summary>
        public bool Send(long commandId, IReadOnlyList<long> words)
        {
            received.Add(new ReceivedCommand(commandId, words.ToArray()));
            if (commandId == UnlockCommandId)
            {
                IsUnlocked = SameWords(words, UnlockWords);
            }
            else if (!IsUnlocked)
            {
                return false;
            }
            if (words.Count > 0)
            {
                var stored = Stored(commandId);
                stored.Clear();
                stored.AddRange(words);
            }
            return true;
        }

        /// <summary>
        /// The first count words stored under commandId, zero-filled to count. A locked device
        /// answers all zeros.
        /// </summary>
        public IReadOnlyList<long> Read(long commandId, int count)
        {
            var words = IsUnlocked ? StoredWords(commandId) : new long[0];
            return Enumerable.Range(0, Math.Max(count, 0)).Select(i => i < words.Count ? words[i] : 0L).ToArray();
        }

        private static bool SameWords(IReadOnlyList<long> a, IReadOnlyList<long> b)
        {
            var length = Math.Max(a.Count, b.Count);
            for (var i = 0; i < length; i++)
            {
                if ((i < a.Count ? a[i] : 0) != (i < b.Count ? b[i] : 0))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
