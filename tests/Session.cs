using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Example;
using TorreVik.Eulear.Stubs;

namespace TorreVik.Eulear.Tests
{
    /// <summary>
    /// A session on a stand-in device file of stubs/devices, joined as the example joins it.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public const long Key = 1;

        public Session(string deviceFile, string connection = null, long key = Key, params string[] options)
        {
            Stand = SimulatedDevice.Load(Path.Combine(AppContext.BaseDirectory, "devices", deviceFile));
            var createParams = Program.Connect(connection ?? (deviceFile.StartsWith("ezairo") ? "ezairo" : "wolverine-sda"), Stand);
            createParams.CommsUnlockKey = key;
            createParams.Options.AddRange(options);
            Device = Eulear.CreateDevice(createParams);
        }

        public EulearApi.Eulear Eulear { get; } = new EulearApi.Eulear();

        public Device Device { get; }

        public SimulatedDevice Stand { get; }

        public PropertyItem this[string path] => Device.Properties[path];

        /// <summary>Runs an action by name and returns its items flattened to identifier and text.</summary>
        public Dictionary<string, string> Run(string action)
        {
            return Eulear.ExecuteAction(action, Device)
                .SelectMany(i => i is PropertyGroup g ? g.Flatten(g.Identifier) : new[] { new KeyValuePair<string, PropertyItem>(i.Identifier, i) })
                .ToDictionary(kv => kv.Key, kv => kv.Value.ValueAsString());
        }

        public void Set(string path, string value)
        {
            SerialisedPropertyItem.WriteValueToTarget(Device.Properties[path], value);
        }

        /// <summary>Sets an action's argument; resize lets a collection change its length.</summary>
        public void SetAction(string path, string value, bool resize = false)
        {
            SerialisedPropertyItem.WriteValueToTarget(Device.Actions[path], value, resize);
        }

        /// <summary>The commands the device received from the given index on.</summary>
        public List<ReceivedCommand> SentFrom(int mark)
        {
            return Stand.Received.Skip(mark).ToList();
        }

        public void Dispose()
        {
            Eulear.CloseDevice(Device);
        }
    }
}
