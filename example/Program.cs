/*
 * Builds a hearing-aid session over a simulated device from command-line arguments, applies each
 * argument in order, then prints what the device received and every device property. Main loads
 * the device file and strips the --key, --queue and --option pairs from the arguments. Connect
 * then wraps the device in the named connection, and Run handles the remaining arguments. The
 * device is closed even when Run throws. The exit code is 2 for too few arguments, 1 for any
 * exception, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.Ezairo;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Stubs;

namespace TorreVik.Eulear.Example
{
    /// <summary>
    /// Opens a session on a stand-in hearing aid (stubs/), sets properties, runs actions and prints what came back:
    ///   dotnet run --project example -- &lt;device-file&gt; &lt;connection&gt; [--key N] [--option NAME]... [--queue LIVE] [properties.X=V | actions.X=V | ActionName]...
    /// connection: ezairo, ezairo-packets, wolverine-sda, wolverine-i2c, voyageur. With --queue, each property set also
    /// queues its write action; the queue runs at the end, with its follow-up saves, ordered for the live program LIVE.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The device file and connection name are both required, so with fewer than two
            // arguments nothing is opened.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: <device-file> <connection> [--key N] [properties.<path>=<value> | actions.<path>=<value> | <action>]...");
                return 2;
            }
            try
            {
                var simulatedDevice = SimulatedDevice.Load(args[0]);
                var rest = args.Skip(2).ToList();
                // TakeOption removes each pair it finds, so Run never sees "--key" or its number
                // as an action name; with no key the unlock key is 0.
                var key = TakeOption(rest, "--key") ?? 0;
                var liveProgram = TakeOption(rest, "--queue");

                var eulear = new EulearApi.Eulear();
                var createParams = Connect(args[1], simulatedDevice);
                createParams.CommsUnlockKey = key;
                // The search restarts after every removal because RemoveRange shifts the later
                // indexes. With "--option A --option B", both A and B are added and all four
                // strings are removed.
                for (var at = rest.IndexOf("--option"); at >= 0; at = rest.IndexOf("--option"))
                {
                    createParams.Options.Add(rest[at + 1]);
                    rest.RemoveRange(at, 2);
                }
                var device = eulear.CreateDevice(createParams);
                // The finally block closes the device even when Run throws; the exception then
                // still reaches the outer catch and gives exit code 1.
                try
                {
                    Run(eulear, device, rest, liveProgram);
                    // This is printed after Run, so the list holds the commands from device
                    // creation and from every write and action.
                    Console.WriteLine("# commands received by the device");
                    foreach (var command in simulatedDevice.Received)
                    {
                        Console.WriteLine(command);
                    }
                    Console.WriteLine("# device properties");
                    Print(device.Properties.Flatten());
                }
                finally
                {
                    eulear.CloseDevice(device);
                }
                return 0;
            }
            catch (Exception e)
            {
                // Only the exception type name and message are printed, not the stack trace.
                Console.Error.WriteLine($"{e.GetType().Name}: {e.Message}");
                return 1;
            }
        }

        /// <summary>
        /// Wraps the stand-in device in the named connection.
        /// </summary>
        public static EulearCreateDeviceParams Connect(string connection, SimulatedDevice device)
        {
            return Connect(connection, device, out _);
        }

        /// <summary>
        /// Wraps the stand-in device in the named connection; isOpen tells whether its stand-in link is open.
        /// </summary>
        public static EulearCreateDeviceParams Connect(string connection, SimulatedDevice device, out Func<bool> isOpen)
        {
            // Each case builds a transport over the same simulated device and captures it in the
            // isOpen closure. An unknown name throws ArgumentException, which Main reports with
            // exit code 1.
            switch (connection)
            {
                case "ezairo":
                    var frames = new SimulatedEzairoTransport(device);
                    isOpen = () => frames.IsOpen;
                    return Params(new EzairoConnection(frames), HearingAidPlatform.Ezairo);
                case "ezairo-packets":
                    // The stand-in answers at once, so the waits are short.
                    var packets = new SimulatedServerPacketTransport(device);
                    isOpen = () => packets.IsOpen;
                    var packetConnection = new EzairoServerPacketConnection(packets);
                    packetConnection.Timings = new EzairoServerPacketTimings(TimeSpan.FromSeconds(2), TimeSpan.FromMilliseconds(300),
                        TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(1), TimeSpan.FromMilliseconds(1));
                    return Params(packetConnection, HearingAidPlatform.Ezairo);
                case "wolverine-sda":
                case "wolverine-i2c":
                case "voyageur":
                    // The three names share one transport type and differ only in the wire.
                    // Voyageur gets its own connection and platform, while both Wolverine wires
                    // use WolverineConnection with the protocol that matches the wire.
                    var wire = connection == "wolverine-sda" ? WolverineWire.Sda : connection == "wolverine-i2c" ? WolverineWire.I2C : WolverineWire.Voyageur;
                    var bytes = new SimulatedWolverineTransport(device, wire);
                    isOpen = () => bytes.IsOpen;
                    return wire == WolverineWire.Voyageur
                        ? Params(new VoyageurConnection(bytes), HearingAidPlatform.Voyageur)
                        : Params(new WolverineConnection(bytes, wire == WolverineWire.Sda ? new WolverineProtocolSda() : new WolverineProtocolI2C()), HearingAidPlatform.Wolverine);
                default:
                    throw new ArgumentException($"Unknown connection '{connection}'");
            }
        }

        private static EulearCreateDeviceParams Params(Connection connection, HearingAidPlatform platform)
        {
            return new EulearCreateDeviceParams { Connection = connection, HearingAidPlatform = platform };
        }

        public static void Run(EulearApi.Eulear eulear, Device device, IList<string> arguments, long? liveProgram)
        {
            var queue = new List<SerialisedAction>();
            // When every argument contains '=', and also when there are no arguments, the
            // available action identifiers are listed first.
            if (!arguments.Any(a => !a.Contains('=')))
            {
                Console.WriteLine("# actions");
                foreach (var action in device.Actions)
                {
                    Console.WriteLine(action.Identifier);
                }
            }
            foreach (var argument in arguments)
            {
                // An argument without '=' is an action name; the action runs at once and its
                // result groups are flattened for printing.
                var equals = argument.IndexOf('=');
                if (equals < 0)
                {
                    Console.WriteLine($"# {argument}");
                    Print(eulear.ExecuteAction(argument, device).SelectMany(Flatten));
                    continue;
                }
                // The split is at the first '=', so the value may itself contain '='. For
                // "properties.A.B=3" the path is "properties.A.B", the lookup key is "A.B" and the
                // value is "3".
                var path = argument.Substring(0, equals);
                var root = path.StartsWith("properties.") ? device.Properties
                    : path.StartsWith("actions.") ? device.Actions
                    : throw new ArgumentException($"'{path}' starts with neither properties. nor actions.");
                var target = root[path.Substring(path.IndexOf('.') + 1)];
                // A path the device lacks gives PropertyItem.Null, not an exception, so it is
                // checked here.
                if (target == PropertyItem.Null)
                {
                    throw new ArgumentException($"The device has no {path}");
                }
                // The last argument tells whether the target is in the actions tree rather than
                // the properties tree.
                SerialisedPropertyItem.WriteValueToTarget(target, argument.Substring(equals + 1), root == device.Actions);
                // Only property writes look up a write action; the identifier is the path without
                // its "properties." prefix.
                var write = root == device.Properties ? SerialisedAction.GetWriteActionForIdentifier(path.Substring(path.IndexOf('.') + 1)) : null;
                // Write actions are collected only with --queue, and one the list already contains
                // is not added again.
                if (liveProgram.HasValue && write != null && !queue.Contains(write))
                {
                    queue.Add(write);
                }
            }
            if (liveProgram.HasValue)
            {
                // The queued writes and the follow-up actions they require are ordered for the
                // live program number. Each action's stored arguments are written into that action
                // on the device before it is executed.
                foreach (var action in SerialisedAction.OptimiseActionOrder(queue.Concat(SerialisedAction.GetRequiredSubsequentActions(queue)), (int)liveProgram.Value))
                {
                    Console.WriteLine($"# {action.Identifier}");
                    foreach (var argument in action.Properties)
                    {
                        argument.WriteValueToTarget(device.Actions[action.Identifier][argument.QualifiedIdentifier]);
                    }
                    Print(eulear.ExecuteAction(action.Identifier, device).SelectMany(Flatten));
                }
            }
        }

        private static IEnumerable<KeyValuePair<string, PropertyItem>> Flatten(PropertyItem item)
        {
            // A group expands to all its items, prefixed with the group identifier; any other item
            // becomes one pair under its own identifier.
            return item is PropertyGroup group
                ? group.Flatten(group.Identifier)
                : new[] { new KeyValuePair<string, PropertyItem>(item.Identifier, item) };
        }

        private static void Print(IEnumerable<KeyValuePair<string, PropertyItem>> items)
        {
            foreach (var item in items)
            {
                Console.WriteLine($"{item.Key} = {item.Value.ValueAsString()}");
            }
        }

        /// <summary>
        /// Removes "name N" from the arguments and returns N (hex with 0x, or decimal), or null when absent.
        /// </summary>
        private static long? TakeOption(List<string> arguments, string name)
        {
            // Only the first occurrence of the name is taken. For example "--key 0x1F" and "--key
            // 31" both give 31, and a missing name gives null so the caller can choose a default.
            var at = arguments.IndexOf(name);
            if (at < 0)
            {
                return null;
            }
            var text = arguments[at + 1];
            arguments.RemoveRange(at, 2);
            return text.StartsWith("0x") ? Convert.ToInt64(text.Substring(2), 16) : long.Parse(text);
        }
    }
}
