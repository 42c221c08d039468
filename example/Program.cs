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
    ///   dotnet run --project example -- &lt;device-file&gt; &lt;connection&gt; [--key N] [properties.X=V | actions.X=V | ActionName]...
    /// connection: ezairo, ezairo-packets, wolverine-sda, wolverine-i2c, voyageur.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: <device-file> <connection> [--key N] [properties.<path>=<value> | actions.<path>=<value> | <action>]...");
                return 2;
            }
            try
            {
                var simulatedDevice = SimulatedDevice.Load(args[0]);
                var rest = args.Skip(2).ToList();
                long key = 0;
                var keyAt = rest.IndexOf("--key");
                if (keyAt >= 0)
                {
                    key = ParseNumber(rest[keyAt + 1]);
                    rest.RemoveRange(keyAt, 2);
                }

                var eulear = new EulearApi.Eulear();
                var createParams = Connect(args[1], simulatedDevice);
                createParams.CommsUnlockKey = key;
                var device = eulear.CreateDevice(createParams);
                try
                {
                    Run(eulear, device, rest);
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
                Console.Error.WriteLine($"{e.GetType().Name}: {e.Message}");
                return 1;
            }
        }

        /// <summary>
        /// Wraps the stand-in device in the named connection.
        /// </summary>
        public static EulearCreateDeviceParams Connect(string connection, SimulatedDevice device)
        {
            switch (connection)
            {
                case "ezairo":
                    return Params(new EzairoConnection(new SimulatedEzairoTransport(device)), HearingAidPlatform.Ezairo);
                case "ezairo-packets":
                    // The stand-in answers at once, so the waits are short.
                    var packetConnection = new EzairoServerPacketConnection(new SimulatedServerPacketTransport(device));
                    packetConnection.Timings = new EzairoServerPacketTimings(TimeSpan.FromSeconds(2), TimeSpan.FromMilliseconds(300),
                        TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(1), TimeSpan.FromMilliseconds(1));
                    return Params(packetConnection, HearingAidPlatform.Ezairo);
                case "wolverine-sda":
                    return Params(new WolverineConnection(new SimulatedWolverineTransport(device, WolverineWire.Sda), new WolverineProtocolSda()), HearingAidPlatform.Wolverine);
                case "wolverine-i2c":
                    return Params(new WolverineConnection(new SimulatedWolverineTransport(device, WolverineWire.I2C), new WolverineProtocolI2C()), HearingAidPlatform.Wolverine);
                case "voyageur":
                    return Params(new VoyageurConnection(new SimulatedWolverineTransport(device, WolverineWire.Voyageur)), HearingAidPlatform.Voyageur);
                default:
                    throw new ArgumentException($"Unknown connection '{connection}'");
            }
        }

        private static EulearCreateDeviceParams Params(Connection connection, HearingAidPlatform platform)
        {
            return new EulearCreateDeviceParams { Connection = connection, HearingAidPlatform = platform };
        }

        private static void Run(EulearApi.Eulear eulear, Device device, IList<string> arguments)
        {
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
                var equals = argument.IndexOf('=');
                if (equals < 0)
                {
                    Console.WriteLine($"# {argument}");
                    Print(eulear.ExecuteAction(argument, device).SelectMany(Flatten));
                    continue;
                }
                var path = argument.Substring(0, equals);
                var root = path.StartsWith("properties.") ? device.Properties
                    : path.StartsWith("actions.") ? device.Actions
                    : throw new ArgumentException($"'{path}' starts with neither properties. nor actions.");
                var target = root[path.Substring(path.IndexOf('.') + 1)];
                if (target == PropertyItem.Null)
                {
                    throw new ArgumentException($"The device has no {path}");
                }
                SerialisedPropertyItem.WriteValueToTarget(target, argument.Substring(equals + 1));
            }
        }

        private static IEnumerable<KeyValuePair<string, PropertyItem>> Flatten(PropertyItem item)
        {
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

        private static long ParseNumber(string text)
        {
            return text.StartsWith("0x") ? Convert.ToInt64(text.Substring(2), 16) : long.Parse(text);
        }
    }
}
