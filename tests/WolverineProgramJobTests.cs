/*
 * These xUnit tests drive program jobs through a Session over a simulated stand. Each test sets
 * property values and runs named actions. It records the stand's received count as a mark and
 * inspects the commands received after it. Setting arrays are composed per firmware file, together
 * with the submit ids that must change against a default write. SetValidPrograms rewrites the
 * stand's stored 0x7C words to choose which programs look valid. Read-back is checked by replaying
 * a writer's 0x1C-family commands into a fresh session's stand and comparing property values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Stubs;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    /// <summary>Jobs 7 to 9 on the Wolverine platform: write, read and list programs.</summary>
    public class WolverineProgramJobTests
    {
        /// <summary>
        /// Each entry is "path=value" relative to a program; WriteProgram splits it at the first
        /// '=' and prefixes "Programs.{n}.". These settings go to all three files.
        /// </summary>
        private static readonly string[] Common =
        {
            "ProgramConfigModule.BeepLevel_dB=90", "ProgramConfigModule.BeepFrequency_Hz=1500",
            "ProgramConfigModule.VolumeMin_dB=-12", "ProgramConfigModule.VolumeMax_dB=6",
            "AfsModule.Enabled=Boolean.True", "AfsModule.LowFrequencyHz=3000", "AfsModule.SuppressionTime_s=20", "AfsModule.Mode=AfsMode.One",
            "EnrModule.Enabled=Boolean.True", "EnrModule.NoiseHoldSmoothingFactor=12", "EnrModule.NoiseFallingSmoothingFactor=5",
            "EnrModule.NoiseNormalSmoothingFactor=8", "EnrModule.NumberOfActiveChannels=3", "EnrModule.Channels.1.StartBin=4",
            "EnrModule.Channels.2.StartBin=9", "EnrModule.Channels.1.MaxAttenuation_dB=12", "EnrModule.Channels.1.SnrThreshold_dB=8",
            "EnrModule.Channels.1.NoiseThreshold_dBSPL=50", "EnrModule.Channels.1.ExpansionTransitionRatio=0.5",
            "EnrModule.Channels.1.NoiseReductionRatio_dB_Per_dBSPL=0.5",
            "IssModule.Enabled=Boolean.True", "IssModule.Threshold_dBSPL=70",
            "WnrModule.Enabled=Boolean.True", "WnrModule.SuppressionStrength=WnrSuppressionStrength.Strong", "WnrModule.DualMicModeEnabled=Boolean.True",
        };

        /// <summary>
        /// Concatenated into the settings of wolverine-1 and wolverine-2 only.
        /// </summary>
        private static readonly string[] Mce =
        {
            "MceModule.Enabled=Boolean.True", "MceModule.ExpansionThreshold_dBSPL=50", "MceModule.ExpansionRatio=0.5",
            "MceModule.OnsetTimeConstant_ms=400", "MceModule.OffsetTimeConstant_ms=40",
        };

        /// <summary>
        /// Concatenated into the settings of wolverine-1 and wolverine-2 only, after Mce.
        /// </summary>
        private static readonly string[] Adro =
        {
            "AdroModule.MolsEnabled=Boolean.False", "AdroModule.FixedGainEnabled=Boolean.True", "AdroModule.FlatGainEnabled=Boolean.True",
            "AdroModule.FlatMolEnabled=Boolean.True", "AdroModule.FlatGainReferenceFrequency_Hz=2000", "AdroModule.FlatMolReferenceFrequency_Hz=1500",
            "AdroModule.AudibilityPercentile=40", "AdroModule.AudibilitySlewRate_dB_per_s=10", "AdroModule.ComfortPercentile=80",
            "AdroModule.ComfortSlewRate_dB_per_s=15", "AdroModule.GainSlewDown_dB_per_s=6", "AdroModule.GainSlewUp_dB_per_s=5",
        };

        // Per file: the input module and the settings of the modules its firmware lists, and the submit commands they change.
        private static readonly Dictionary<string, (string[] Settings, long[] Submits)> Files = new Dictionary<string, (string[], long[])>
        {
            // Settings are applied in array order, so a later entry for the same path would
            // overwrite an earlier one. Submits lists the command ids whose last words must differ
            // from a default write, e.g. twelve ids here and seven for wolverine-3.
            ["wolverine-1.txt"] = (Common.Concat(Mce).Concat(Adro).Concat(new[]
            {
                "InputModule=DdmModule", "DfbcModule.Enabled=Boolean.True", "DfbcModule.Mode=DfbcMode.SlowWeakDfbc",
                "EnrModule.Channels.1.UpperNoiseThreshold_dBSPL=74", "EnrModule.Channels.1.SpeechAdaptiveSmoothingFactor=7",
                "AfsModule.HighFrequencyHz=6000", "EnrModule.SpeechNonAdaptiveSmoothingFactor=3",
                "AdroModule.AudibilityTargets_dBSPL=125 55,250 55,500 58,750 60,1000 62,1500 62,2000 64,3000 64,4000 66,6000 66",
                "AdroModule.MaximumGains_dB=125 20,250 22,500 25,750 28,1000 30,1500 32,2000 34,3000 35,4000 35,6000 30",
                "AdroModule.MinGainEnabled=Boolean.True", "AdroModule.MinGains_dB=125 4,250 4,500 5,750 5,1000 6,1500 6,2000 7,3000 7,4000 8,6000 8",
                "AdroModule.AdaptiveEnabled=Boolean.True", "AdroModule.AdaptionTime_s=10", "AdroModule.SnrThreshold_dB=5",
                "AdroModule.ComfortTargetDeltas_dB=125 -1,250 -1,500 -2,750 -2,1000 -3,1500 -3,2000 -2,3000 -2,4000 -1,6000 -1",
                "DdmModule.OmniThreshold_dBSPL=70", "DdmModule.OpenEarModeCutoffFrequency_Hz=2000", "DdmModule.OpenEarModeEnabled=Boolean.False",
                "DdmModule.DdmMode=DdmMode.FixedDirectionalMic", "DdmModule.FixedPolarPattern=PolarPattern.Cardioid",
                "DdmModule.CompensatingFilterCutoffFrequency_Hz=180", "DdmModule.AdaptionFilterTimeConstant_ms=256",
            }).ToArray(), new long[] { 0x18C, 0x8B, 0xCB, 0xDB, 0xEB, 0x2F, 0x9F, 0x5F, 0xAF, 0xFF, 0x48F, 0x11F }),
            ["wolverine-2.txt"] = (Common.Concat(Mce).Concat(Adro).Concat(new[]
            {
                "InputModule=AdmModule", "DfbcModule.Enabled=Boolean.True", "DfbcModule.Mode=DfbcMode.SlowStrongDfbc",
                "EnrModule.Channels.1.UpperNoiseThreshold_dBSPL=74", "EnrModule.SpeechAdaptiveSmoothingFactor=7", "AfsModule.HighFrequencyHz=7000",
                "AdroModule.MaximumOutputLimits_dBSPL=125 96,250 97,500 98,750 96,1000 97,1500 98,2000 96,3000 97,4000 98,6000 96,8000 97,9000 98,10000 96,11200 97",
            }).ToArray(), new long[] { 0x18C, 0x8B, 0xCB, 0xDB, 0x9F, 0x5F, 0xAF, 0xFF, 0x48F, 0x11F }),
            // MCE stays off: it has no threshold shaping for 64 bins at 32000 Hz.
            ["wolverine-3.txt"] = (Common.Concat(new[]
            {
                "InputModule=MixedModeModule", "MixedModeModule.MicInputScale_dB=-10", "FbcModule.Enabled=Boolean.True", "AfsModule.HighFrequencyHz=9000",
            }).ToArray(), new long[] { 0x18C, 0x6F, 0x9F, 0x5F, 0xAF, 0xFF, 0x11F }),
        };

        /// <summary>Writes the program with the settings; returns the commands the device received.</summary>
        private static List<ReceivedCommand> WriteProgram(Session session, int program, IEnumerable<string> settings)
        {
            // The calibration read runs before the mark below is taken, so its traffic never
            // appears in the returned list.
            session.Run("ReadCalibrationAction");
            foreach (var setting in settings)
            {
                // IndexOf finds the first '=', so values such as "125 55,250 55" keep their commas
                // and spaces; an entry with no '=' gives -1 and Substring(0, -1) throws.
                var equals = setting.IndexOf('=');
                // For program 1, "AfsModule.Mode=AfsMode.One" sets "Programs.1.AfsModule.Mode" to
                // "AfsMode.One".
                session.Set($"Programs.{program}.{setting.Substring(0, equals)}", setting.Substring(equals + 1));
            }
            // Taken after all Set calls, so only traffic caused by the write action itself is
            // returned.
            var mark = session.Stand.Received.Count;
            // The index stays set on the session, so a later bare Run("WriteProgramAction") still
            // targets this program.
            session.SetAction("WriteProgramAction.ProgramIndexToWrite", program.ToString());
            session.Run("WriteProgramAction");
            return session.SentFrom(mark);
        }

        /// <summary>
        /// Groups by command id and keeps only the words of the last command with each id, so a
        /// module submitted twice is compared by its final words.
        /// </summary>
        private static Dictionary<long, IReadOnlyList<long>> Last(IEnumerable<ReceivedCommand> commands) =>
            commands.GroupBy(c => c.CommandId).ToDictionary(g => g.Key, g => g.Last().Words);

        /// <summary>
        /// Unpacks the byte stream into 20-bit words with WordRepacker, so fields can be read by
        /// word index.
        /// </summary>
        private static long[] Words20(IEnumerable<long> bytes) =>
            TorreVik.Eulear.Utilities.WordRepacker.Word20BitToBytes.Unpack(bytes).ToArray();

        /// <summary>Makes the device report only the programs in the mask as valid (the stored words of command 0x7C).</summary>
        private static void SetValidPrograms(Session session, int mask)
        {
            // Copies the stored words, replaces only word 0 and sends them back; a mask of 0b0101
            // leaves the bit for program 1 clear, which the restricted test treats as a cleared
            // program.
            var words = session.Stand.StoredWords(0x7C).ToArray();
            words[0] = mask;
            session.Stand.Send(0x7C, words);
        }

        // Jobs 7 and 8: every program module of the file sends its DSP words with the non-default settings,
        // and stores them in the fitting table, from which a read on another session restores them.
        [Theory]
        [InlineData("wolverine-1.txt", "voyageur")]
        [InlineData("wolverine-2.txt", "wolverine-sda")]
        [InlineData("wolverine-3.txt", "wolverine-i2c")]
        public void WrittenProgramReachesTheDeviceAndReadsBack(string file, string connection)
        {
            var (settings, submits) = Files[file];
            List<ReceivedCommand> defaults;
            // The baseline write with no settings uses its own session, disposed before the writer
            // opens, so its defaults cannot leak into the second write.
            using (var plain = new Session(file, connection))
            {
                defaults = WriteProgram(plain, 1, new string[0]);
            }

            using var writer = new Session(file, connection);
            var sent = WriteProgram(writer, 1, settings);
            var before = Last(defaults);
            var after = Last(sent);
            // && short-circuits, so an id missing from the baseline passes without reading after;
            // an id in the baseline but absent from after throws KeyNotFoundException.
            Assert.All(submits, id => Assert.False(before.ContainsKey(id) && before[id].SequenceEqual(after[id]), $"0x{id:X} unchanged"));

            using var reader = new Session(file, connection);
            // Only commands whose low byte is 0x1C are replayed, each under id + 0x10, e.g. 0x11C
            // is stored as 0x12C. That is the id family the read sequence in the RAM-history test
            // requests.
            foreach (var command in sent.Where(c => (c.CommandId & 0xFF) == 0x1C))
            {
                reader.Stand.Send(command.CommandId + 0x10, command.Words);
            }
            // The reader repeats the writer's order: calibration first, then program index 1, then
            // the read.
            reader.Run("ReadCalibrationAction");
            reader.SetAction("ReadProgramAction.ProgramIndexToRead", "1");
            reader.Run("ReadProgramAction");
            // Every path set on the writer, e.g. "Programs.1.AfsModule.Mode", must read back with
            // the same string value.
            Assert.All(settings.Select(s => "Programs.1." + s.Substring(0, s.IndexOf('='))),
                path => Assert.Equal(writer[path].ValueAsString(), reader[path].ValueAsString()));
        }

        // Job 7: the startup delay goes out as global program data, then the program is written and saved.
        [Fact]
        public void WriteProgramAndStartupDelayWritesTheDelayThenTheProgram()
        {
            using var session = new Session("wolverine-1.txt");
            session.Run("ReadCalibrationAction");
            // wolverine-1 reports unrestricted writes, which the unrestricted branch of the
            // restricted test also relies on.
            Assert.Equal("Boolean.False", session.Run("GetIsWriteProgramRestrictedAction")["IsWriteProgramRestricted"]);
            session.Set("Programs.StartupDelay_s", "4");
            session.SetAction("WriteProgramAndStartupDelayAction.ProgramIndexToWrite", "2");
            var mark = session.Stand.Received.Count;
            session.Run("WriteProgramAndStartupDelayAction");
            var sent = session.SentFrom(mark);
            // The delay goes out first as 0x6C. Its third 20-bit word is 4 s × 1000 = 4000.
            Assert.Equal(0x6C, sent[0].CommandId);
            Assert.Equal(4000, Words20(sent[0].Words)[2]);
            Assert.Contains(sent, c => c.CommandId == 0x18C);
            Assert.Contains(sent, c => c.CommandId == 0x11C);
            // Program 2 ends with 0x30C here, while the unrestricted write of program 1 below ends
            // with 0x20C.
            Assert.Equal(0x30C, sent.Last().CommandId);

            // An out-of-range delay must throw before anything is sent, so the mark must see no
            // traffic.
            session.Set("Programs.StartupDelay_s", "1000");
            mark = session.Stand.Received.Count;
            Assert.Throws<InvalidOperationException>(() => session.Run("WriteStartupDelayAction"));
            Assert.Empty(session.SentFrom(mark));
        }

        // Job 7: a restricted write loads the program first and refuses a cleared one; an unrestricted write does neither.
        [Fact]
        public void RestrictedWriteLoadsTheProgramAndRefusesAClearedOne()
        {
            // wolverine-2 reports restricted writes without a prior calibration read.
            using (var restricted = new Session("wolverine-2.txt"))
            {
                Assert.Equal("Boolean.True", restricted.Run("GetIsWriteProgramRestrictedAction")["IsWriteProgramRestricted"]);
                var sent = WriteProgram(restricted, 1, new string[0]);
                // A restricted write starts with the 0x7C valid-program query and a 0x25C command
                // before the first submit 0x18C; 0x12C also appears among the sent commands.
                Assert.Equal(new long[] { 0x7C, 0x25C, 0x18C }, sent.Take(3).Select(c => c.CommandId));
                Assert.Contains(sent, c => c.CommandId == 0x12C);

                // The action still targets program 1 from WriteProgram, and program 1 is now
                // cleared. Only the 0x7C query goes out before the refusal.
                SetValidPrograms(restricted, 0b0101);
                var mark = restricted.Stand.Received.Count;
                var e = Assert.Throws<InvalidOperationException>(() => restricted.Run("WriteProgramAction"));
                Assert.Equal("Cannot write to cleared program in restricted mode", e.Message);
                Assert.Equal(new long[] { 0x7C }, restricted.SentFrom(mark).Select(c => c.CommandId));
            }

            using var unrestricted = new Session("wolverine-1.txt");
            SetValidPrograms(unrestricted, 0b0101);
            var written = WriteProgram(unrestricted, 1, new string[0]);
            // With the same mask, an unrestricted write sends no 0x5C- or 0x2C-family command, so
            // it neither loads the program nor checks for a cleared one.
            Assert.DoesNotContain(written, c => (c.CommandId & 0xFF) == 0x5C || (c.CommandId & 0xFF) == 0x2C);
            Assert.Equal(0x20C, written.Last().CommandId);
        }

        // Job 7: writing to RAM submits the modules but writes no fitting table and saves nothing; a program index beyond the device's programs is refused.
        [Fact]
        public void WriteProgramToRamSubmitsOnly()
        {
            using var session = new Session("wolverine-3.txt");
            session.Run("ReadCalibrationAction");
            session.Set("Programs.4.IssModule.Enabled", "Boolean.True");
            session.SetAction("WriteProgramToRamAction.ProgramIndexToWrite", "4");
            var mark = session.Stand.Received.Count;
            session.Run("WriteProgramToRamAction");
            var sent = session.SentFrom(mark);
            // Single asserts exactly one 0xFF submit was sent after enabling IssModule on program
            // 4; its first word must be 1.
            Assert.Equal(1, Words20(sent.Single(c => c.CommandId == 0xFF).Words)[0]);
            // A RAM write sends no 0x1C-family fitting table writes and no 0x0C-family commands
            // such as the saves seen above.
            Assert.DoesNotContain(sent, c => (c.CommandId & 0xFF) == 0x1C || (c.CommandId & 0xFF) == 0x0C);

            session.SetAction("WriteProgramToRamAction.ProgramIndexToWrite", "6");
            // Index 6 on wolverine-3 is refused with ArgumentException, not
            // InvalidOperationException.
            Assert.Throws<ArgumentException>(() => session.Run("WriteProgramToRamAction"));
        }

        // Job 8: the read fills the program RAM history, so writing the same program to RAM sends nothing;
        // a device with restricted writes refuses the action.
        [Fact]
        public void ReadProgramAndPopulateProgramRamHistoryLeavesNothingToResend()
        {
            using (var session = new Session("wolverine-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                session.SetAction("ReadProgramAndPopulateProgramRamHistoryAction.ProgramIndexToRead", "0");
                var mark = session.Stand.Received.Count;
                session.Run("ReadProgramAndPopulateProgramRamHistoryAction");
                // The read sends the valid-program query, one 0x15C, then five reads 0x12C through
                // 0x52C in order.
                Assert.Equal(new long[] { 0x7C, 0x15C, 0x12C, 0x22C, 0x32C, 0x42C, 0x52C }, session.SentFrom(mark).Select(c => c.CommandId));
                Assert.Equal("Boolean.True", session["Programs.0.ProgramEnabled"].ValueAsString());

                session.SetAction("WriteProgramToRamAction.ProgramIndexToWrite", "0");
                mark = session.Stand.Received.Count;
                session.Run("WriteProgramToRamAction");
                // The history filled by the read matches program 0, so the RAM write finds nothing
                // to send.
                Assert.Empty(session.SentFrom(mark));
            }

            using var restricted = new Session("wolverine-2.txt");
            // The refusal on the restricted device happens without a calibration read or an index
            // set.
            Assert.Throws<InvalidOperationException>(() => restricted.Run("ReadProgramAndPopulateProgramRamHistoryAction"));
        }

        // Job 9: the valid programs, the hidden autoswitch program and the startup delay, as results and as device properties.
        [Fact]
        public void GlobalProgramDataListsTheProgramsOnTheDevice()
        {
            using var session = new Session("wolverine-2.txt", "wolverine-i2c");
            var items = session.Run("GetGlobalProgramDataAndValidProgramsAction");
            // Results come back as strings, with indices joined by commas and booleans as
            // "Boolean.True".
            Assert.Equal("0,1,2,3", items["EnabledProgramIndices"]);
            Assert.Equal("3", items["AutoSwitchProgramIndex"]);
            Assert.Equal("Boolean.True", items["AutoSwitchProgramIsHidden"]);
            Assert.Equal("0", items["StartupDelay_s"]);

            // The local value 7 is set first, so the read shows it overwrites the property with
            // the device's 0.
            session.Set("Programs.StartupDelay_s", "7");
            session.Run("ReadGlobalProgramDataAction");
            Assert.Equal("3", session["Programs.AutoSwitchProgramIndex"].ValueAsString());
            Assert.Equal("Boolean.True", session["Programs.AutoSwitchProgramIsHidden"].ValueAsString());
            Assert.Equal("0", session["Programs.StartupDelay_s"].ValueAsString());
        }
    }
}
