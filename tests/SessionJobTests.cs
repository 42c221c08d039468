/*
 * Each test loads a device file into a SimulatedDevice, joins it through Example.Program.Connect
 * to one of the five connections, creates the device with Eulear, and checks both the action
 * results and the commands the stand recorded in Received. CreateDevice itself sends the unlock
 * and keylock commands, so tests take Received.Count as a mark before the step under test and
 * compare only what came after. Session wraps the same join for tests that need no isOpen probe,
 * while the other tests build the parameters themselves to change the key, options or keylock
 * before CreateDevice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Stubs;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    /// <summary>Jobs 1 to 6: sessions over every connection, and the framework commands.</summary>
    public class SessionJobTests
    {
        /// <summary>
        /// The named connection over a stand-in device, joined by example/Program.cs, with the key the
        /// device files want and whether the stand-in link is open.
        /// </summary>
        private static EulearCreateDeviceParams Join(string connection, SimulatedDevice stand, out Func<bool> isOpen)
        {
            var createParams = Example.Program.Connect(connection, stand, out isOpen);
            // Tests that need a wrong key overwrite CommsUnlockKey after Join returns.
            createParams.CommsUnlockKey = Session.Key;
            return createParams;
        }

        /// <summary>
        /// Device files are read from a devices folder beside the test binary, so they must be
        /// copied to the output directory.
        /// </summary>
        private static SimulatedDevice Stand(string file) =>
            SimulatedDevice.Load(Path.Combine(AppContext.BaseDirectory, "devices", file));

        /// <summary>
        /// Groups are flattened under their identifier, which gives keys such as Modules.0.Variant;
        /// ToDictionary throws if two items flatten to the same key.
        /// </summary>
        private static Dictionary<string, string> Run(EulearApi.Eulear eulear, Device device, string action) =>
            eulear.ExecuteAction(action, device)
                .SelectMany(i => i is PropertyGroup g ? g.Flatten(g.Identifier) : new[] { new KeyValuePair<string, PropertyItem>(i.Identifier, i) })
                .ToDictionary(kv => kv.Key, kv => kv.Value.ValueAsString());

        // Jobs 1 to 5: CreateDevice unlocks, reads the firmware table, sets the keylock; CloseDevice closes the link.
        [Theory]
        [InlineData("ezairo-1.txt", "ezairo", 0x801020, "131844 3002 64 16000 8")]
        [InlineData("ezairo-1.txt", "ezairo-packets", 0x801020, "131844 3002 64 16000 8")]
        [InlineData("wolverine-1.txt", "wolverine-sda", 0x2A, "66051 3002 64 16000 4")]
        [InlineData("wolverine-2.txt", "wolverine-i2c", 0x2A, "65793 2001 32 23270 4")]
        [InlineData("wolverine-3.txt", "voyageur", 0x2A, "131073 3002 64 32000 6")]
        public void SessionUnlocksReadsFirmwareSetsKeylockAndCloses(string file, string connection, long keylockOn, string firmware)
        {
            // Each case gets a fresh stand, so Received starts empty and the stand starts locked.
            var stand = Stand(file);
            var eulear = new EulearApi.Eulear();
            var device = eulear.CreateDevice(Join(connection, stand, out var isOpen));

            Assert.True(stand.IsUnlocked);
            // Strings are compared because record equality compares the Words lists by reference,
            // not by content; the keylock-on command with no data is expected as the last command
            // CreateDevice sends.
            Assert.Equal(new ReceivedCommand(keylockOn, new long[0]).ToString(), stand.Received.Last().ToString());
            var info = Run(eulear, device, "GetFirmwareInfoAction");
            // The five values are joined in this order, so for ezairo-1.txt 131844 is
            // FirmwareVersion and 8 is NumberOfPrograms.
            Assert.Equal(firmware, string.Join(" ", new[] { "FirmwareVersion", "ManufacturerId", "NumberOfFftBins", "SamplingRate_Hz", "NumberOfPrograms" }.Select(k => info[k])));
            Assert.True(isOpen());

            eulear.CloseDevice(device);
            Assert.False(isOpen());
            // Once the device is closed, any further action throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => eulear.ExecuteAction("GetFirmwareInfoAction", device));
        }

        // Job 2: the packet connection refuses null timings and timings whose acknowledgement delay is not shorter than the send timeout.
        [Fact]
        public void PacketTimingsThatCannotAcknowledgeAreRefused()
        {
            // No device is created here; only the connection object from the joined parameters is
            // used.
            var connection = (EzairoServerPacketConnection)Join("ezairo-packets", Stand("ezairo-1.txt"), out _).Connection;
            var ms = new Func<int, TimeSpan>(n => TimeSpan.FromMilliseconds(n));
            Assert.Throws<ArgumentNullException>(() => connection.Timings = null);
            // The failed assignment must leave the earlier Timings in place, and the next line
            // checks that they still allow acknowledgement.
            Assert.Throws<ArgumentException>(() => connection.Timings = new EzairoServerPacketTimings(ms(300), ms(300), ms(300), ms(300), ms(1)));
            Assert.True(connection.Timings.IsTransmissionAcknowledgementPossible);
        }

        // Job 1: GetIsConnectedAction reads the chip identifier; another identifier reads as not connected.
        [Fact]
        public void EzairoGetIsConnectedReadsTheChipIdentifier()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                var mark = session.Stand.Received.Count;
                Assert.Equal("Boolean.True", session.Run("GetIsConnectedAction")["IsConnected"]);
                // The check sends exactly one command, a read of 0x800050.
                Assert.Equal(0x800050, session.SentFrom(mark).Single().CommandId);

                // The device is unlocked, so this direct send is accepted and replaces the stored
                // identifier word, and the next check reads it as another chip.
                session.Stand.Send(0x800050, new long[] { 0x123456 });
                Assert.Equal("Boolean.False", session.Run("GetIsConnectedAction")["IsConnected"]);
            }
        }

        // Job 1: the internal firmware details come only with the ShowInternalFirmwareInfo option.
        [Fact]
        public void FirmwareInfoShowsBlockCountsAndModulesWithTheInternalOption()
        {
            var eulear = new EulearApi.Eulear();
            var createParams = Join("ezairo", Stand("ezairo-1.txt"), out _);
            // Options travel in the create parameters, so this one must be added before
            // CreateDevice.
            createParams.Options.Add("ShowInternalFirmwareInfo");
            var device = eulear.CreateDevice(createParams);
            var info = Run(eulear, device, "GetFirmwareInfoAction");
            eulear.CloseDevice(device);

            Assert.Equal("10 8 64 8", string.Join(" ", new[] { "LoggingPeriodMinutes", "NumCalBlocks", "NumFittingTableBlocks", "NumMdaBlocks" }.Select(k => info[k])));
            Assert.Equal("1 263 1 10 1", string.Join(" ", new[] { "ModuleNumber", "Variant", "Version", "Revision", "Update" }.Select(k => info["Modules.0." + k])));
            // Every module in the firmware table has a ModuleNumber key; ezairo-1.txt lists 33 of
            // them.
            Assert.Equal(33, info.Keys.Count(k => k.EndsWith(".ModuleNumber")));
        }

        // Jobs 1 to 5: a wrong key ends in CommsUnlockFailException, with the link closed again; key 0 sends no words over packets.
        [Theory]
        [InlineData("ezairo-1.txt", "ezairo")]
        [InlineData("ezairo-1.txt", "ezairo-packets")]
        [InlineData("ezairo-1.txt", "ezairo-packets", 0)]
        [InlineData("wolverine-1.txt", "voyageur")]
        public void WrongKeyFailsTheUnlockAndClosesTheLink(string file, string connection, long key = 2)
        {
            var stand = Stand(file);
            var createParams = Join(connection, stand, out var isOpen);
            // The default key 2 differs from Session.Key 1; the third case tries key 0.
            createParams.CommsUnlockKey = key;

            var e = Assert.Throws<CommsUnlockFailException>(() => new EulearApi.Eulear().CreateDevice(createParams));
            Assert.EndsWith($"Key used: {key}", e.Message);
            // The stand stays locked, because the unlock command never carried the unlock words.
            Assert.False(stand.IsUnlocked);
            Assert.False(isOpen());
        }

        // Job 6: the framework commands send their ids with no data; ClearHistoryAction makes a cached read go to the device again.
        [Theory]
        [InlineData("ezairo-1.txt", "ezairo", new long[] { 0x800020, 0x801020, 0x800010, 0x800000 })]
        [InlineData("wolverine-1.txt", "wolverine-sda", new long[] { 0x3A, 0x2A, 0x1A, 0x0A })]
        public void FrameworkCommandsSendTheirIdsAndClearHistoryRereads(string file, string connection, long[] ids)
        {
            using (var session = new Session(file, connection))
            {
                var mark = session.Stand.Received.Count;
                foreach (var action in new[] { "DisableKeylockAction", "EnableKeylockAction", "ActivateAction", "MuteAction" })
                {
                    Assert.Empty(session.Run(action));
                }
                // The ids arrive in the order the actions ran; the ezairo 0x801020 is the same
                // keylock-on command that CreateDevice sends.
                Assert.Equal(ids, session.SentFrom(mark).Select(c => c.CommandId));
                Assert.All(session.SentFrom(mark), c => Assert.Empty(c.Words));

                mark = session.Stand.Received.Count;
                session.Run("ReadCalibrationAction");
                var reads = session.SentFrom(mark).Select(c => c.CommandId).ToList();
                Assert.NotEmpty(reads);
                mark = session.Stand.Received.Count;
                session.Run("ReadCalibrationAction");
                // The second read is served from the cache, so nothing reaches the device.
                Assert.Empty(session.SentFrom(mark));
                session.Run("ClearHistoryAction");
                session.Run("ReadCalibrationAction");
                // After ClearHistoryAction the same read commands go out again, in the same order
                // as the first time.
                Assert.Equal(reads, session.SentFrom(mark).Select(c => c.CommandId));
            }
        }

        // Job 6: keylock on (the CreateDevice default) records program RAM sends, so a repeat is skipped;
        // DisableKeylockAction drops the record; ConnectWithKeylockOff sends the disable command and records nothing.
        [Fact]
        public void KeylockDecidesWhetherProgramRamRepeatsAreSent()
        {
            // Each pass uses a fresh stand and device, so keylock-off starts with no record left
            // over from the keylock-on pass.
            foreach (var keylockOff in new[] { false, true })
            {
                var stand = Stand("ezairo-1.txt");
                var eulear = new EulearApi.Eulear();
                var createParams = Join("ezairo", stand, out _);
                createParams.ConnectWithKeylockOff = keylockOff;
                var device = eulear.CreateDevice(createParams);
                // CreateDevice ends with the disable-keylock command 0x800020 when connecting with
                // keylock off, and with the enable command 0x801020 otherwise.
                Assert.Equal(keylockOff ? 0x800020 : 0x801020, stand.Received.Last().CommandId);
                eulear.ExecuteAction("ReadCalibrationAction", device);
                eulear.ExecuteAction("ReadProgramAction", device);

                // This counts the commands that one WriteProgramToRamAction sends.
                Func<int> sentByWrite = () =>
                {
                    var mark = stand.Received.Count;
                    eulear.ExecuteAction("WriteProgramToRamAction", device);
                    return stand.Received.Count - mark;
                };
                var first = sentByWrite();
                Assert.True(first > 0);
                // With keylock on the sends were recorded, so an identical repeat sends nothing;
                // with it off the repeat sends the same count again.
                Assert.Equal(keylockOff ? first : 0, sentByWrite());
                if (!keylockOff)
                {
                    eulear.ExecuteAction("DisableKeylockAction", device);
                    eulear.ExecuteAction("EnableKeylockAction", device);
                    // Disabling and enabling again drops the record, so the next write sends
                    // everything as the first one did.
                    Assert.Equal(first, sentByWrite());
                }
                // The device is closed inside the loop, so each pass closes its own link.
                eulear.CloseDevice(device);
            }
        }
    }
}
