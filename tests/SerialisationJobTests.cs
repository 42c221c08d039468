/*
 * Checks that device property values turn into text and back, that bad text leaves a value
 * unchanged, and that queued write actions are reordered around the live program and followed by
 * the save they need. Most tests open a Session on a simulated device file, change values with
 * SerialisedPropertyItem.WriteValueToTarget, run actions, and compare what the device received
 * after a mark. The mark is Stand.Received.Count read just before the action runs, so SentFrom
 * returns only the commands that action sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Example;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    public class SerialisationJobTests
    {
        /// <summary>
        /// Qualified identifiers shared by several tests; ezairo-1.txt starts the two standby
        /// values at Boolean.False and 5, and StandbyWriteAction sends them.
        /// </summary>
        private const string StandbyEnabled = "GlobalModules.StandbyModule.Enabled";
        private const string StandbyThreshold = "GlobalModules.StandbyModule.TimeThreshold_s";
        private const string AudibilityTargets = "Programs.0.AdroModule.AudibilityTargets_dBSPL";

        // Job 39: device properties to text and back, as the example sets and prints them.
        [Fact]
        public void PropertyValuesSerialiseAndWriteBackIntoTheDevice()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                // Flatten yields each leaf with its qualified identifier, and Serialise gets the
                // group path as a prefix; the Contains checks below show each saved item carries
                // the full identifier, so it can be looked up on the device again.
                var saved = session.Device.Properties.Flatten()
                    .Where(kv => kv.Key.StartsWith("GlobalModules.StandbyModule."))
                    .Select(kv => SerialisedPropertyItem.Serialise("GlobalModules.StandbyModule", kv.Value)).ToList();
                // Contains matches a newly built item, so these checks rely on
                // SerialisedPropertyItem comparing by identifier and text.
                Assert.Contains(new SerialisedPropertyItem(StandbyEnabled, "Boolean.False"), saved);
                Assert.Contains(new SerialisedPropertyItem(StandbyThreshold, "5"), saved);

                session.Set(StandbyEnabled, "Boolean.True");
                session.Set(StandbyThreshold, "7.5");
                // Counting before the run lets SentFrom return only what the standby write sends;
                // Single fails if that is more than one command.
                var mark = session.Stand.Received.Count;
                session.Run("StandbyWriteAction");
                Assert.Equal(new long[] { 1, 75, 10, 7 }, session.SentFrom(mark).Single().Words.Take(4));

                // The saved list was taken before the Set calls and still holds the starting text,
                // so writing it back restores Boolean.False and 5.
                saved.ForEach(item => item.WriteValueToTarget(session[item.QualifiedIdentifier]));
                Assert.Equal("Boolean.False", session[StandbyEnabled].ValueAsString());
                Assert.Equal("5", session[StandbyThreshold].ValueAsString());

                // A predicate applies at every level: an accepted group keeps only the children it accepts.
                var kept = session.Device.Properties.Flatten((id, item) => id == "GlobalModules" || id.StartsWith("GlobalModules.StandbyModule")).ToList();
                // The predicate passes GlobalModules itself so its children get tested, and below
                // it only standby leaves pass, so the kept count equals the serialised count.
                Assert.Equal(saved.Count, kept.Count);
                Assert.All(kept, kv => Assert.StartsWith("GlobalModules.StandbyModule.", kv.Key));
            }
        }

        [Fact]
        public void EveryKindOfValueComesBackFromItsText()
        {
            using (var ezairo = new Session("ezairo-1.txt"))
            using (var wolverine = new Session("wolverine-1.txt"))
            {
                // Reads calibration first so the calibration items serialised below hold values
                // read from the device.
                wolverine.Run("ReadCalibrationAction");
                var advertising = ezairo.Device.Actions["WriteBleAdvertisingDataAction.AdvertisingDataToWrite"];
                // Gives the advertising argument a value, so its round trip below goes from
                // "Eulear" to empty text and back.
                SerialisedPropertyItem.WriteValueToTarget(advertising, "Eulear");
                var mda = ezairo["MdaModule.MdaData"];
                var calibration = wolverine["CalibrationModule.1"];
                // Each replacement text has as many entries as the item's current value, because
                // writing without resize refuses a change of length; bytes use i % 200 to stay
                // below 256, and the calibration values count up from -32.
                var cases = new (PropertyItem Item, string Other)[]
                {
                    (ezairo[AudibilityTargets], "125 55.5,250 55,500 55,750 55,1000 55,1500 55,2000 55,3000 55,4000 55,6000 50"),
                    (mda, string.Join(",", mda.AsBytes().Values.Select((_, i) => i % 200))),
                    (calibration, string.Join(",", Enumerable.Range(-32, calibration.AsNumericCollection().Values.Count))),
                    (advertising, ""),
                    (ezairo.Eulear.ExecuteAction("MfiReadAction", ezairo.Device).OfType<VersionPropertyItem>().First(), "1.2.3"),
                };
                foreach (var (item, other) in cases)
                {
                    // A null prefix keeps the item's own identifier; comparing ValueAsString after
                    // each write shows it returns exactly the text WriteValueToTarget accepted,
                    // for every kind of value.
                    var saved = SerialisedPropertyItem.Serialise(null, item);
                    SerialisedPropertyItem.WriteValueToTarget(item, other);
                    Assert.Equal(other, item.ValueAsString());
                    saved.WriteValueToTarget(item);
                    Assert.Equal(saved.SerialisedValue, item.ValueAsString());
                }
            }
        }

        [Fact]
        public void MistakenTextIsRefusedAndLeavesTheValue()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                var targets = session[AudibilityTargets];
                var before = targets.ValueAsString();
                // Two pairs written into the ten-pair collection are refused without resize, and
                // the reread value shows nothing was partly written.
                Assert.Throws<InvalidOperationException>(() => SerialisedPropertyItem.WriteValueToTarget(targets, "125 55,250 55"));
                Assert.Equal(before, targets.ValueAsString());
                // With resize true the same text is accepted and the collection shrinks to two
                // pairs.
                SerialisedPropertyItem.WriteValueToTarget(targets, "125 55,250 55", true);
                Assert.Equal("125 55,250 55", targets.ValueAsString());

                // The short name "Digital" is refused and the mode keeps its full enum text.
                Assert.Throws<InvalidOperationException>(() => session.Set("DeviceConfigModule.VolumeControlMode", "Digital"));
                Assert.Equal("DeviceConfigVolumeControlMode.Analog", session["DeviceConfigModule.VolumeControlMode"].ValueAsString());
                Assert.Throws<InvalidOperationException>(() => session.Set(StandbyThreshold, ""));
            }
        }

        // Job 40: queued changes become write actions, ordered for the live program, with the save that follows them.
        [Fact]
        public void QueuedChangesRunAsOrderedWriteActionsWithTheirFollowUp()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                var writeProgram1 = session.Device.Actions["WriteProgramAction"];
                // The argument is set on the device's action before it is wrapped, so the
                // serialised action carries program index 1.
                SerialisedPropertyItem.WriteValueToTarget(writeProgram1["ProgramIndexToWrite"], "1");
                var queue = new[]
                {
                    SerialisedAction.GetWriteActionForIdentifier(AudibilityTargets),
                    SerialisedAction.GetWriteActionForIdentifier(StandbyEnabled),
                    new SerialisedAction(writeProgram1),
                };
                // An action built from its name alone has no arguments, so it differs from one
                // built from the configured item.
                Assert.NotEqual(new SerialisedAction("WriteProgramAction"), new SerialisedAction(writeProgram1));
                // With program 1 live, the program writes move together with the live one first,
                // so WriteProgramAction for index 1 comes before the program 0 audibility write.
                var ordered = SerialisedAction.OptimiseActionOrder(queue, 1).ToList();
                // The standby and program writes need a single WriteGlobalModuleDataAction, which
                // is appended last.
                ordered.AddRange(SerialisedAction.GetRequiredSubsequentActions(ordered));
                Assert.Equal(new[] { "WriteProgramAction", "WriteProgramAndStartupDelayAction", "StandbyWriteAction", "WriteGlobalModuleDataAction" },
                    ordered.Select(a => a.Identifier));
                Assert.Equal(new[] { "1", "0" }, ordered.Take(2).Select(a => a.Properties.Single().SerialisedValue));

                session.Set(StandbyEnabled, "Boolean.True");
                var mark = session.Stand.Received.Count;
                // Runs the actions in the order chosen above, writing each one's arguments into
                // the device's action before it runs.
                ordered.ForEach(action => Execute(session, action));
                var sent = session.SentFrom(mark);
                // Only the command ids of the last two commands and the first word of the
                // second-to-last are checked.
                Assert.Equal(0x800292, sent[sent.Count - 2].CommandId);
                Assert.Equal(1, sent[sent.Count - 2].Words[0]);
                Assert.Equal(0x800091, sent[sent.Count - 1].CommandId);

                // The example queues a program write after the startup-delay write that has no program index.
                mark = session.Stand.Received.Count;
                // Runs the example with two property assignments and live program 1; the checks
                // look for command ids anywhere in what was sent, not for their order.
                Program.Run(session.Eulear, session.Device, new List<string> { "properties.Programs.StartupDelay_s=3", "properties.Programs.1.IssModule.Enabled=Boolean.True" }, 1);
                sent = session.SentFrom(mark);
                Assert.Contains(sent, c => c.CommandId == 0x8001B2 && c.Words[0] == 1);
                Assert.Contains(sent, c => c.CommandId == 0x801021);
            }
        }

        [Fact]
        public void TheLiveProgramIsWrittenAfterTheOtherProgramsAndBeforeWhatFollowedThem()
        {
            // Local helper for one program's AdroModule write action; the asserts below compare
            // these actions by value.
            SerialisedAction Program(int index) => SerialisedAction.GetWriteActionForIdentifier($"Programs.{index}.AdroModule");
            var standby = SerialisedAction.GetWriteActionForIdentifier(StandbyEnabled);
            var mda = SerialisedAction.GetWriteActionForIdentifier("MdaModule.MdaData");

            // With live program 3 the program writes gather where the first of them stood, live
            // first and then by index, while mda and standby keep their places: mda, 2, standby,
            // 3, 0 becomes mda, 3, 0, 2, standby.
            Assert.Equal(new[] { mda, Program(3), Program(0), Program(2), standby },
                SerialisedAction.OptimiseActionOrder(new[] { mda, Program(2), standby, Program(3), Program(0) }, 3));
            // When the live program is the only one written, a WriteProgramToRamAction for index 0
            // is placed right after it.
            Assert.Equal(new[] { Program(1), new SerialisedAction("WriteProgramToRamAction", new SerialisedPropertyItem("ProgramIndexToWrite", "0")), standby },
                SerialisedAction.OptimiseActionOrder(new[] { Program(1), standby }, 1));
            // Without program writes the given order is kept.
            Assert.Equal(new[] { standby, mda }, SerialisedAction.OptimiseActionOrder(new[] { standby, mda }, 1));
        }

        [Fact]
        public void LoggingAndGlobalModuleWritesAreFollowedByOneSave()
        {
            // Builds argument-free actions from names and returns only the identifiers of their
            // follow-ups.
            IEnumerable<string> FollowUps(params string[] ids) =>
                SerialisedAction.GetRequiredSubsequentActions(ids.Select(id => new SerialisedAction(id))).Select(a => a.Identifier);

            // Program and rocker switch writes share one global-module save.
            Assert.Equal(new[] { "WriteGlobalModuleDataAction" }, FollowUps("WriteProgramAction", "RockerSwitchWriteAction"));
            // When a logging write is in the batch, the combined logging and global-module save
            // replaces the global one, still only once.
            Assert.Equal(new[] { "WriteLoggingAndGlobalModuleDataAction" }, FollowUps("StandbyWriteAction", "UsageLoggingWriteAction"));
            Assert.Equal(new[] { "WriteLoggingAndGlobalModuleDataAction" }, FollowUps("CasAcclimatisationWriteAction"));
            // Program and MDA writes need no save.
            Assert.Empty(FollowUps("WriteProgramAction", "MdaWriteAction"));
            // The save action needs no further save after it.
            Assert.Empty(FollowUps("WriteLoggingAndGlobalModuleDataAction"));
        }

        [Fact]
        public void EveryWritableDevicePropertyMapsToAnActionTheDeviceOffers()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                // Properties with no write action give null and are dropped; Distinct merges equal
                // actions, but one identifier with different arguments stays separate, which is
                // why identifiers are made distinct again below.
                var actions = session.Device.Properties.Flatten()
                    .Select(kv => SerialisedAction.GetWriteActionForIdentifier(kv.Key)).Where(a => a != null).Distinct().ToList();
                foreach (var action in actions)
                {
                    // The check treats PropertyItem.Null as the device not offering that action.
                    var item = session.Device.Actions[action.Identifier];
                    Assert.NotSame(PropertyItem.Null, item);
                    foreach (var argument in action.Properties)
                    {
                        // Every argument text must be accepted by the device's matching argument.
                        argument.WriteValueToTarget(item[argument.QualifiedIdentifier]);
                    }
                }
                // Ordinal sorting keeps the expected list independent of culture.
                Assert.Equal(new[]
                {
                    "CasAcclimatisationWriteAction", "DeviceConfigWriteAction", "MdaWriteAction", "MfiWriteAction", "NoiseQuietLoggingWriteAction",
                    "OmniDirectionalLoggingWriteAction", "PowerInWriteAction", "RockerSwitchWriteAction", "StandbyWriteAction",
                    "TelecoilCalibrationWriteAction", "TuneAlertsWriteAction", "TuneAlertsWriteConfigAction", "UsageLoggingWriteAction",
                    "VoicePromptsSetEnabledStateAction", "VoicePromptsSetVolumeAction", "VoicePromptsWriteInputInjectAction",
                    "VolumeLearningWriteAction", "WriteCalibrationAction", "WriteProgramAndStartupDelayAction",
                }, actions.Select(a => a.Identifier).Distinct().OrderBy(id => id, StringComparer.Ordinal));
            }
        }

        /// <summary>Writes a serialised action's arguments into the device's action and runs it.</summary>
        private static void Execute(Session session, SerialisedAction action)
        {
            var item = session.Device.Actions[action.Identifier];
            foreach (var argument in action.Properties)
            {
                // The arguments go into the device's own action item before the run, because that
                // is where the action is executed from.
                argument.WriteValueToTarget(item[argument.QualifiedIdentifier]);
            }
            // ToList enumerates the returned items; the caller does not use their values.
            session.Eulear.ExecuteAction(action.Identifier, session.Device).ToList();
        }
    }
}
