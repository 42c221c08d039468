/*
 * Tests writing, reading and listing Ezairo programs by checking the command ids and words the
 * stand receives. Settings holds a non-default value for each program-module property,
 * SubmitCommands gives the first submit command of each module, and SelectableInputs names the
 * input modules that count only when the program selects them. The theory writes program 1 once
 * with defaults and once with Settings applied through Apply, then asserts that every present
 * module's words changed. It then copies the sent fitting-table and WDRC words to a fresh
 * session's read ids and expects ProgramValues to read back what was written. The facts cover
 * write order, save-command flags, range refusals and history-based partial writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Stubs;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    /// <summary>Jobs 7 to 9 on the Ezairo platform: write, read and list programs, with every program module.</summary>
    public class EzairoProgramJobTests
    {
        // Non-default settings of every Ezairo program module ("CAS." is AdroModule or Amplifier3Module; "+=" shifts a
        // curve by that many dB). Each is set where the device has the property.
        private static readonly string[] Settings =
        {
            "ProgramConfigModule.BeepLevel_dB=90", "ProgramConfigModule.BeepFrequency_Hz=1500",
            "ProgramConfigModule.VolumeMin_dB=-12", "ProgramConfigModule.VolumeMax_dB=6",
            "ProgramConfigModule.FlatBatteryBeepLevel_dB=85", "ProgramConfigModule.FlatBatteryBeepFrequency_Hz=2000",
            "CAS.MolsEnabled=Boolean.False", "CAS.FixedGainEnabled=Boolean.True", "CAS.AudibilityPercentile=40",
            "CAS.AudibilitySlewRate_dB_per_s=30", "CAS.ComfortPercentile=80", "CAS.ComfortSlewRate_dB_per_s=40",
            "CAS.GainSlewDown_dB_per_s=6", "CAS.GainSlewUp_dB_per_s=5", "CAS.LoudDetectEnabled=Boolean.True",
            "CAS.LoudDetectThresholdPercentOfChannels=50", "CAS.LoudDetectSlewDown_dB_per_s=0.5", "CAS.LoudDetectSlewUp_dB_per_s=1.5",
            "CAS.MinGainEnabled=Boolean.True", "CAS.AdaptiveEnabled=Boolean.True", "CAS.AdaptionTime_s=10", "CAS.SnrThreshold_dB=5",
            "CAS.NumberOfActiveChannels=8", "CAS.AudibilityTargets_dBSPL+=-5", "CAS.ComfortTargets_dBSPL+=5", "CAS.MaximumGains_dB+=-5",
            "CAS.MaximumOutputLimits_dBSPL+=-5", "CAS.MinGains_dB+=-3", "CAS.AudibilityTargetDeltas_dB+=-3",
            "CAS.ComfortTargetDeltas_dB+=2", "CAS.MaximumGainDeltas_dB+=-2", "CAS.MaximumOutputLimitDeltas_dB+=3",
            "CAS.WapNoiseLevelThresholdsByChannelEndFrequencyHz_dBSPL+=5",
            "WdrcModule.NumberOfActiveChannels=2", "WdrcModule.OutputLimitingEnabled=Boolean.True",
            "WdrcModule.Channels.1.StartBin=4", "WdrcModule.Channels.0.ExpanderCompressionRatio=0.8",
            "WdrcModule.Channels.1.ExpanderAttack_ms=10", "WdrcModule.Channels.1.ExpanderRelease_ms=100",
            "WdrcModule.Channels.1.KneePoints.0.Threshold_dBSPL=50", "WdrcModule.Channels.1.KneePoints.0.CompressionRatio=2.5",
            "WdrcModule.Channels.1.KneePoints.1.Threshold_dBSPL=60", "WdrcModule.Channels.1.KneePoints.1.CompressionRatio=4",
            "WdrcModule.Channels.1.KneePoints.1.Attack_ms=10", "WdrcModule.Channels.1.KneePoints.1.Release_ms=100",
            "WdrcModule.Channels.1.OutputLimitingKneePoint.Threshold_dBSPL=90", "WdrcModule.Channels.1.OutputLimitingKneePoint.CompressionRatio=10",
            "WdrcModule.Channels.1.OutputLimitingKneePoint.Attack_ms=2", "WdrcModule.Channels.1.OutputLimitingKneePoint.Release_ms=20",
            "WdrcModule.BinGains.3=-12", "WdrcModule.BinGains.0=30",
            "DdmModule.OmniThreshold_dBSPL=70", "DdmModule.OpenEarModeCutoffFrequency_Hz=2000", "DdmModule.OpenEarModeEnabled=Boolean.False",
            "DdmModule.DdmMode=DdmMode.FixedDirectionalMic", "DdmModule.FixedPolarPattern=PolarPattern.Cardioid",
            "DdmModule.CompensatingFilterCutoffFrequency_Hz=180", "DdmModule.AdaptionFilterTimeConstant_ms=256",
            "DdmModule.OmniThresholdAppliesToFixedDirectionalMic=Boolean.False",
            "MixedModeModule.MicInputScale_dB=-10", "MixedModeModule.MixedMode=MixedMode.FrontAndDai",
            "DfbcModule.Enabled=Boolean.True", "DfbcModule.Mode=DfbcMode.SlowWeakDfbc",
            "DfbcModule.FastModeAdaptationExponentLimit=9", "DfbcModule.SlowModeAdaptationExponent=13",
            "AfsModule.Enabled=Boolean.True", "AfsModule.LowFrequencyHz=3000", "AfsModule.HighFrequencyHz=6000",
            "AfsModule.SuppressionTime_s=20", "AfsModule.Mode=AfsMode.One", "AfsModule.PhaseChangeThreshold=262144",
            "AfsModule.DetectionTimeFftWindows=7",
            "McnsModule.Enabled=Boolean.True", "McnsModule.NumberOfActiveChannels=2", "McnsModule.Channels.1.StartBin=6",
            "McnsModule.Channels.1.ExpansionThreshold_dBSPL=50", "McnsModule.Channels.1.ExpansionRatio=0.5",
            "McnsModule.Channels.1.OffsetTimeConstant_ms=40", "McnsModule.Channels.1.OnsetTimeConstant_ms=400",
            "EnrModule.Enabled=Boolean.True", "EnrModule.NoiseHoldSmoothingFactor=12", "EnrModule.NoiseFallingSmoothingFactor=5",
            "EnrModule.NoiseNormalSmoothingFactor=8", "EnrModule.SpeechNonAdaptiveSmoothingFactor=3", "EnrModule.NumberOfActiveChannels=3",
            "EnrModule.Channels.1.MaxAttenuation_dB=12", "EnrModule.Channels.1.SnrThreshold_dB=8",
            "EnrModule.Channels.1.NoiseThreshold_dBSPL=50", "EnrModule.Channels.1.ExpansionTransitionRatio=0.5",
            "EnrModule.Channels.1.NoiseReductionRatio_dB_Per_dBSPL=0.5", "EnrModule.Channels.1.UpperNoiseThreshold_dBSPL=75",
            "EnrModule.Channels.1.SpeechAdaptiveSmoothingFactor=7",
            "NoiseGeneratorModule.Enabled=Boolean.True", "NoiseGeneratorModule.ExternalAudioMuted=Boolean.True",
            "NoiseGeneratorModule.Level_dBSPL=50", "NoiseGeneratorModule.FilterResponse=NoiseGeneratorFilterResponse.Custom",
            "NoiseGeneratorModule.CustomFilterTaps.CustomFilterTapB0=0.75", "NoiseGeneratorModule.CustomFilterTaps.CustomFilterTapB1=-0.25",
            "NoiseGeneratorModule.CustomFilterTaps.CustomFilterTapB2=0.0625", "NoiseGeneratorModule.CustomFilterTaps.CustomFilterTapA1=0.5",
            "NoiseGeneratorModule.CustomFilterTaps.CustomFilterTapA2=-0.125",
            "NoiseGeneratorModule.FilterResponse2=NoiseGeneratorFilterResponse.Custom",
            "NoiseGeneratorModule.CustomFilterTaps2.CustomFilterTapB0=0.5", "NoiseGeneratorModule.CustomFilterTaps2.CustomFilterTapB1=0.25",
            "NoiseGeneratorModule.CustomFilterTaps2.CustomFilterTapB2=0.125", "NoiseGeneratorModule.CustomFilterTaps2.CustomFilterTapA1=-0.5",
            "NoiseGeneratorModule.CustomFilterTaps2.CustomFilterTapA2=0.25",
            "IssModule.Enabled=Boolean.True", "IssModule.Threshold_dBSPL=70",
            "WnrModule.Enabled=Boolean.True", "WnrModule.SuppressionStrength=WnrSuppressionStrength.Strong",
            "WnrModule.DualMicDetectionChiSquaredThreshold=3.5", "WnrModule.DualMicDetectionThreshold_dBSPL=80",
            "WnrAdvancedModule.Enabled=Boolean.True", "WnrAdvancedModule.DualMicDetectionChiSquaredThreshold=3.5",
            "WnrAdvancedModule.DualMicDetectionThreshold_dBSPL=80", "WnrAdvancedModule.SuppressionTimeConstant_ms=300",
            "WnrAdvancedModule.NumberOfLowFrequencySuppressionBins=5", "WnrAdvancedModule.LowFrequencyCompressionRatio=2.5",
            "WnrAdvancedModule.HighFrequencyCompressionRatio=3", "WnrAdvancedModule.SingleMicDetectionThresholds_dBSPL.0=60",
            "WnrAdvancedModule.CompressionKneePoints_dBSPL.1=50",
            "WdrcAcclimatisationModule.Enabled=Boolean.True", "WdrcAcclimatisationModule.FixedModeEnabled=Boolean.True",
            "WdrcAcclimatisationModule.FixedModePercentLevel=50", "WdrcAcclimatisationModule.CompressionRatioToAcclimatise=1",
            "WdrcAcclimatisationModule.MaxBinGainDeltas_dB.2=5", "WdrcAcclimatisationModule.MaxBinGainDeltas_dB.0=-4",
            "WdrcAcclimatisationModule.CompressionRatioDeltas.1=0.5", "WdrcAcclimatisationModule.CompressionRatioDeltas.0=0.3",
            "AgcoModule.Enabled=Boolean.True", "AgcoModule.Threshold_dBFS=-6", "AgcoModule.AttackTimeConstant_ms=5",
            "AgcoModule.ReleaseTimeConstant_ms=100",
            "TelecoilAgcModule.Enabled=Boolean.True", "TelecoilAgcModule.RisingLevelTimeConstant_ms=200",
            "TelecoilAgcModule.FallingLevelTimeConstant_ms=2000", "TelecoilAgcModule.LowerInputThreshold_dBSPL=60",
            "TelecoilAgcModule.UpperInputThreshold_dBSPL=70", "TelecoilAgcModule.MaximumGain_dB=20",
            "McadmModule.McadmMode=DdmMode.FixedDirectionalMic", "McadmModule.AdaptionTimeConstant_s=0.256",
            "McadmModule.CompensatingFilterCutoffFrequency_Hz=180", "McadmModule.OmniThresholdAppliesToFixedDirectionalMic=Boolean.True",
            "McadmModule.Channels.1.FixedPolarPattern=PolarPattern.HyperCardioid", "McadmModule.Channels.1.OmniThreshold_dBSPL=60",
            "McadmModule.Channels.1.MicDelay_us=40",
        };

        // The first submit command of each program module's DSP words.
        private static readonly Dictionary<string, long> SubmitCommands = new Dictionary<string, long>
        {
            ["ProgramConfigModule"] = 0x800081, ["AdroModule"] = 0x804002, ["Amplifier3Module"] = 0x804832, ["WdrcModule"] = 0x8000B2,
            ["DdmModule"] = 0x800022, ["MixedModeModule"] = 0x800062, ["DfbcModule"] = 0x800052, ["AfsModule"] = 0x800082,
            ["McnsModule"] = 0x800092, ["EnrModule"] = 0x8000C2, ["NoiseGeneratorModule"] = 0x800172, ["IssModule"] = 0x8001B2,
            ["WnrModule"] = 0x8001C2, ["WnrAdvancedModule"] = 0x8001C2, ["WdrcAcclimatisationModule"] = 0x8022A2,
            ["AgcoModule"] = 0x800382, ["TelecoilAgcModule"] = 0x800802, ["McadmModule"] = 0x800822,
        };

        // The input modules that only take part when the program selects them.
        private static readonly string[] SelectableInputs = { "DdmModule", "MixedModeModule", "McadmModule" };

        [Fact]
        public void Job7_WriteProgramAndStartupDelaySendsTheDelayTheModuleWordsTheFittingTableAndTheSave()
        {
            // The session is declared with a using declaration, so it is disposed at the end of
            // the method.
            using var session = new Session("ezairo-5.txt");
            session.Run("ReadCalibrationAction");
            Assert.Equal("Boolean.False", session.Run("GetIsWriteProgramRestrictedAction")["IsWriteProgramRestricted"]);
            session.Set("Programs.StartupDelay_s", "3.5");
            session.Set("Programs.4.ProgramConfigModule.VolumeMin_dB", "-12");
            session.Set("Programs.4.Amplifier3Module.AdaptiveEnabled", "Boolean.True");
            session.Set("Programs.4.Amplifier3Module.NumberOfActiveChannels", "8");
            session.SetAction("WriteProgramAndStartupDelayAction.ProgramIndexToWrite", "4");
            var mark = session.Stand.Received.Count;
            // Everything the write sends after the mark is collected for the checks below.
            session.Run("WriteProgramAndStartupDelayAction");
            var sent = session.SentFrom(mark);

            // The startup delay of 3.5 s arrives first, as 350 in the third word of 0x800061, so
            // the delay counts hundredths of a second.
            Assert.Equal(new ReceivedCommand(0x800061, new long[] { 0, 0, 350 }).ToString(), sent[0].ToString());
            // Words returns the last command with this id, and VolumeMin_dB = -12 lands in its
            // third word.
            Assert.Equal(0xFE01B4, Words(sent, 0x800081)[2]);
            // Amplifier3 sends its WAP noise thresholds in the ten fixed channels of 64 bins, not in the program's eight.
            Assert.Equal(10, Words(sent, 0x80B832).Count(w => w != 0));
            // The fitting-table write 0x800001 is among the commands, and program 4's save command
            // 0x804021 comes last.
            Assert.Contains(sent, c => c.CommandId == 0x800001);
            Assert.Equal(0x804021, sent.Last().CommandId);

            // To RAM only: the module words, no fitting table and no save.
            session.Set("Programs.4.ProgramConfigModule.VolumeMax_dB", "6");
            session.SetAction("WriteProgramToRamAction.ProgramIndexToWrite", "4");
            mark = session.Stand.Received.Count;
            session.Run("WriteProgramToRamAction");
            sent = session.SentFrom(mark);
            // VolumeMax_dB = 6 lands in the fourth word of the program config submit.
            Assert.Equal(0xFF26, Words(sent, 0x800081)[3]);
            // Ids ending in 0x01 are the fitting-table writes and ids ending in 0x21 are the
            // saves, and the RAM write must send neither.
            Assert.DoesNotContain(sent, c => (c.CommandId & 0xFF) == 0x01 || (c.CommandId & 0xFF) == 0x21);
        }

        [Fact]
        public void Job8_ReadProgramLoadsTheStoredProgramOverTheLocalSettings()
        {
            using var session = new Session("ezairo-1.txt");
            session.Run("ReadCalibrationAction");
            // These local settings differ from the stored program, so the read has to overwrite
            // each of them.
            session.Set("Programs.0.IssModule.Enabled", "Boolean.True");
            session.Set("Programs.0.WdrcModule.NumberOfActiveChannels", "2");
            session.Set("Programs.0.InputModule", "DdmModule");
            session.Set("Programs.0.McnsModule.Enabled", "Boolean.True");
            session.Set("Programs.0.AgcoModule.Enabled", "Boolean.True");
            // The stored table also holds the empty MCNS and AGCO records that a disabled module was stored as.
            var table = Enumerable.Range(0, 7).SelectMany(b => session.Stand.StoredWords(0x800011 | b << 12)).Select(w => (int)w);
            // Appends empty records 8 and 35, sorts all records by RecordId, re-encodes them and
            // seeds the result back in 16-word blocks.
            var words = FittingTableFormatter.Encode(FittingTableFormatter.Decode(table)
                .Concat(new[] { new FittingTableItem(8, new int[0]), new FittingTableItem(35, new int[0]) }).OrderBy(i => i.RecordId)).ToList();
            // The test block * 16 < Count gives ceil(Count / 16) blocks. For example, 100 words
            // give blocks 0 to 6, and the last block holds 4 words.
            for (var block = 0; block * 16 < words.Count; block++)
            {
                session.Stand.Send(0x800011 | block << 12, words.Skip(block * 16).Take(16).Select(w => (long)w).ToArray());
            }
            session.SetAction("ReadProgramAction.ProgramIndexToRead", "0");
            var mark = session.Stand.Received.Count;
            session.Run("ReadProgramAction");

            // The read asks for the stored program with 0x800031.
            Assert.Contains(session.SentFrom(mark), c => c.CommandId == 0x800031);
            Assert.Equal("Boolean.False", session["Programs.0.McnsModule.Enabled"].ValueAsString());
            Assert.Equal("Boolean.False", session["Programs.0.AgcoModule.Enabled"].ValueAsString());
            Assert.Equal("Boolean.False", session["Programs.0.IssModule.Enabled"].ValueAsString());
            // One WDRC channel and FrontMicModule come from the stored program and replace the
            // local 2 and DdmModule.
            Assert.Equal("1", session["Programs.0.WdrcModule.NumberOfActiveChannels"].ValueAsString());
            Assert.Equal("FrontMicModule", session["Programs.0.InputModule"].ValueAsString());
        }

        [Fact]
        public void Job9_GlobalProgramDataListsValidProgramsAndTheHiddenAutoswitchProgram()
        {
            using var session = new Session("ezairo-2.txt");
            // The action reports indices as a comma-separated list. With ezairo-2.txt, program 3
            // is both enabled and the hidden autoswitch program.
            var items = session.Run("GetGlobalProgramDataAndValidProgramsAction");
            Assert.Equal("0,1,2,3", items["EnabledProgramIndices"]);
            Assert.Equal("3", items["AutoSwitchProgramIndex"]);
            Assert.Equal("Boolean.True", items["AutoSwitchProgramIsHidden"]);

            // The local 9 s is overwritten by the read with the device's 0.
            session.Set("Programs.StartupDelay_s", "9");
            session.Run("ReadGlobalProgramDataAction");
            Assert.Equal("3", session["Programs.AutoSwitchProgramIndex"].ValueAsString());
            Assert.Equal("Boolean.True", session["Programs.AutoSwitchProgramIsHidden"].ValueAsString());
            Assert.Equal("0", session["Programs.StartupDelay_s"].ValueAsString());
        }

        /// <summary>
        /// Every program module of the file, with non-default settings: its submit sends other words than the
        /// defaults do, and its settings come back when the written program is read (the test copies the
        /// fitting-table words and the WDRC words the write sent to the ids the read asks for).
        /// </summary>
        [Theory]
        [InlineData("ezairo-1.txt", "McadmModule", "", "McadmModule.AdaptionTimeConstant_s=1.5",
            "WdrcModule.NumberOfActiveKneePointsPerChannel=3", "WdrcModule.Channels.1.KneePoints.2.Threshold_dBSPL=70")]
        [InlineData("ezairo-1.txt", "DdmModule", "")]
        [InlineData("ezairo-1.txt", "MixedModeModule", "")]
        [InlineData("ezairo-1.txt", "DualMicModule", "WnrAdvanced")]
        [InlineData("ezairo-2.txt", "McadmModule", "")]
        [InlineData("ezairo-2.txt", "DdmModule", "")]
        [InlineData("ezairo-2.txt", "TelecoilModule", "")]
        [InlineData("ezairo-3.txt", "RearMicModule", "")]
        [InlineData("ezairo-3.txt", "FrontMicModule", "WnrAdvanced")]
        [InlineData("ezairo-4.txt", "DaiModule", "")]
        [InlineData("ezairo-5.txt", "DualMicModule", "",
            "WdrcModule.NumberOfActiveKneePointsPerChannel=3", "WdrcModule.Channels.1.KneePoints.2.Threshold_dBSPL=70")]
        public void EveryProgramModuleSendsItsWordsAndStoresAndRestoresItsSettings(string file, string input, string option, params string[] extra)
        {
            // An empty option string means a session without options.
            var options = option == "" ? new string[0] : new[] { option };
            List<ReceivedCommand> defaults;
            // This baseline session writes program 1 with every default, for comparison with the
            // configured write below.
            using (var plain = new Session(file, "ezairo", Session.Key, options))
            {
                defaults = WriteProgram1(plain);
            }

            using var writer = new Session(file, "ezairo", Session.Key, options);
            writer.Set("Programs.1.InputModule", input);
            // The DualMic and Ddm inputs also turn on dual-mic mode in both WNR modules.
            var dualMic = input == "DualMicModule" || input == "DdmModule" ? new[] { "WnrModule.DualMicModeEnabled=Boolean.True", "WnrAdvancedModule.DualMicModeEnabled=Boolean.True" } : new string[0];
            // The order is Settings, then extra, then dual-mic, so a later entry for the same path
            // wins. For example, the extra AdaptionTimeConstant_s=1.5 replaces the 0.256 set
            // earlier.
            foreach (var setting in Settings.Concat(extra).Concat(dualMic))
            {
                Apply(writer, setting, input);
            }
            // Program 1's values are captured before the write, as the reference the read must
            // reproduce.
            var written = ProgramValues(writer.Device, input);
            var sent = WriteProgram1(writer);

            // The modules checked are those the device has under Programs.1 that are not
            // unselected inputs. WnrModule and WnrAdvancedModule share the first submit id.
            var modules = SubmitCommands.Keys.Where(m => writer.Device.Properties["Programs.1." + m] != PropertyItem.Null && !Unselected(m + ".", input)).ToList();
            // The list must come out empty. A module whose last submit words match the default run
            // is named in the failure message.
            Assert.Equal(new string[0], modules.Where(m => string.Join(" ", Words(sent, SubmitCommands[m])) == string.Join(" ", Words(defaults, SubmitCommands[m]))));

            // Builds a fresh session, seeds it with what the write sent, reads calibration and
            // then reads program 1.
            Session Read(params string[] readOptions)
            {
                var reader = new Session(file, "ezairo", Session.Key, readOptions);
                // The mask ignores the block nibble, so any block's fitting-table write, for
                // example 0x802001, is answered at 0x802011.
                foreach (var command in sent.Where(c => (c.CommandId & 0xFF0FFF) == 0x800001))
                {
                    reader.Stand.Send(command.CommandId | 0x10, command.Words);
                }
                // The DSP reports the WDRC words it was sent: thresholds, ratios, bin gains, output thresholds and ratios.
                var wdrcReadIds = new Dictionary<long, long> { [2] = 0x800372, [5] = 0x801372, [6] = 0x802372, [7] = 0x803372, [10] = 0x804372 };
                // Bits 12 to 17 pick the WDRC block and bits 18 to 23 are kept. For example,
                // 0x8450B2 is block 5, so it is answered at 0x801372 | 0x840000 = 0x841372.
                foreach (var command in sent.Where(c => (c.CommandId & 0xF00FFF) == 0x8000B2 && wdrcReadIds.ContainsKey((c.CommandId >> 12) & 0x3F)))
                {
                    reader.Stand.Send(wdrcReadIds[(command.CommandId >> 12) & 0x3F] | (command.CommandId & 0xFC0000), command.Words);
                }
                reader.Run("ReadCalibrationAction");
                reader.SetAction("ReadProgramAction.ProgramIndexToRead", "1");
                reader.Run("ReadProgramAction");
                return reader;
            }
            if (option == "WnrAdvanced" && file == "ezairo-1.txt")
            {
                // The advanced WNR record has a size that a session without the option reads as WNR (it knows 32, 64 and 128 bins).
                using var plain = Read();
                // A session without the option reads the advanced record as a WNR record and
                // reports WNR enabled.
                Assert.Equal("Boolean.True", plain["Programs.1.WnrModule.Enabled"].ValueAsString());
            }
            using var reader = Read(options);
            var read = ProgramValues(reader.Device, input);
            // For every written key whose read value differs, one line is collected with both
            // values. A key missing from the read makes the dictionary index throw.
            var lost = written.Where(kv => read[kv.Key] != kv.Value).Select(kv => $"{kv.Key}: wrote {kv.Value}, read {read[kv.Key]}").ToList();
            Assert.True(lost.Count == 0, string.Join("\n", lost));
        }

        [Fact]
        public void RestrictedWriteLoadsTheStoredProgramFirstAndRefusesAClearedOne()
        {
            using (var open = new Session("ezairo-1.txt"))
            {
                open.Run("ReadCalibrationAction");
                Assert.Equal("Boolean.False", open.Run("GetIsWriteProgramRestrictedAction")["IsWriteProgramRestricted"]);
                open.SetAction("WriteProgramAction.ProgramIndexToWrite", "2");
                var mark = open.Stand.Received.Count;
                open.Run("WriteProgramAction");
                // An unrestricted write neither reads the stored program 2 (0x802031) nor the
                // fitting table (0x800011).
                Assert.DoesNotContain(open.SentFrom(mark), c => c.CommandId == 0x802031 || c.CommandId == 0x800011);
            }

            using var restricted = new Session("ezairo-4.txt");
            restricted.Run("ReadCalibrationAction");
            Assert.Equal("Boolean.True", restricted.Run("GetIsWriteProgramRestrictedAction")["IsWriteProgramRestricted"]);
            // Enabling ISS gives program 2 a module submit to place in the order checked below.
            restricted.Set("Programs.2.IssModule.Enabled", "Boolean.True");
            restricted.SetAction("WriteProgramAction.ProgramIndexToWrite", "2");
            var start = restricted.Stand.Received.Count;
            restricted.Run("WriteProgramAction");
            var ids = restricted.SentFrom(start).Select(c => c.CommandId).ToList();
            // The expected order is: stored program read, ISS submit 0x8001B2, fitting-table read,
            // fitting-table write.
            Assert.True(ids.IndexOf(0x802031) < ids.IndexOf(0x8001B2) && ids.IndexOf(0x8001B2) < ids.IndexOf(0x800011) && ids.IndexOf(0x800011) < ids.IndexOf(0x800001));
            // Program 2's save command 0x802021 is the last command sent.
            Assert.Equal(0x802021, ids.Last());

            // Programs 4 to 7 cleared on the device.
            restricted.Stand.Send(0x800071, new long[] { 0x0F, 0xFFFFFF, 0 });
            // Program 5 lies in the cleared range, so the write throws.
            restricted.SetAction("WriteProgramAction.ProgramIndexToWrite", "5");
            start = restricted.Stand.Received.Count;
            Assert.Throws<InvalidOperationException>(() => restricted.Run("WriteProgramAction"));
            // None of the program read, the fitting-table write or the save is sent for program 5.
            Assert.DoesNotContain(restricted.SentFrom(start), c => c.CommandId == 0x805031 || c.CommandId == 0x800001 || c.CommandId == 0x805021);
            // With programs 4 to 7 cleared, ReadProgramAndPopulateProgramRamHistoryAction also
            // throws.
            Assert.Throws<InvalidOperationException>(() => restricted.Run("ReadProgramAndPopulateProgramRamHistoryAction"));
        }

        [Fact]
        public void DisabledAndAutoswitchProgramsAreSavedWithTheirFlags()
        {
            using var session = new Session("ezairo-1.txt");
            session.Run("ReadCalibrationAction");
            session.Set("Programs.2.ProgramEnabled", "Boolean.False");
            session.SetAction("WriteProgramAction.ProgramIndexToWrite", "2");
            var mark = session.Stand.Received.Count;
            session.Run("WriteProgramAction");
            // A disabled program sends only its save, 0x812021, where the restricted test saw
            // 0x802021 for an enabled program 2.
            Assert.Equal(new long[] { 0x812021 }, session.SentFrom(mark).Select(c => c.CommandId));

            session.Set("Programs.AutoSwitchProgramIndex", "3");
            session.Set("Programs.AutoSwitchProgramIsHidden", "Boolean.True");
            session.SetAction("WriteProgramAction.ProgramIndexToWrite", "3");
            mark = session.Stand.Received.Count;
            session.Run("WriteProgramAction");
            // The hidden autoswitch program 3 ends with the save id 0x833021.
            Assert.Equal(0x833021, session.SentFrom(mark).Last().CommandId);

            // Pointing autoswitch at the disabled program 2 makes the write throw before anything
            // is sent.
            session.Set("Programs.AutoSwitchProgramIndex", "2");
            session.SetAction("WriteProgramAction.ProgramIndexToWrite", "2");
            mark = session.Stand.Received.Count;
            Assert.Throws<InvalidOperationException>(() => session.Run("WriteProgramAction"));
            Assert.Empty(session.SentFrom(mark));
        }

        [Fact]
        public void AProgramIndexOrStartupDelayOutOfRangeSendsNothing()
        {
            using var session = new Session("ezairo-1.txt");
            session.Run("ReadCalibrationAction");
            session.SetAction("WriteProgramAction.ProgramIndexToWrite", "8");
            var mark = session.Stand.Received.Count;
            // Program index 8 is refused with ArgumentException before any command is sent.
            Assert.Throws<ArgumentException>(() => session.Run("WriteProgramAction"));

            // A startup delay of 1000 s is refused with InvalidOperationException, and the single
            // empty check below covers both refusals.
            session.Set("Programs.StartupDelay_s", "1000");
            session.SetAction("WriteProgramAndStartupDelayAction.ProgramIndexToWrite", "1");
            Assert.Throws<InvalidOperationException>(() => session.Run("WriteProgramAndStartupDelayAction"));
            Assert.Empty(session.SentFrom(mark));
        }

        [Fact]
        public void AfterReadProgramAndPopulateHistoryAWriteSendsOnlyTheChangedModuleWords()
        {
            using var session = new Session("ezairo-5.txt");
            session.Run("ReadCalibrationAction");
            session.SetAction("ReadProgramAndPopulateProgramRamHistoryAction.ProgramIndexToRead", "0");
            session.Run("ReadProgramAndPopulateProgramRamHistoryAction");
            // After the history read, only AGCO changes.
            session.Set("Programs.0.AgcoModule.Enabled", "Boolean.True");
            session.SetAction("WriteProgramAction.ProgramIndexToWrite", "0");
            var mark = session.Stand.Received.Count;
            session.Run("WriteProgramAction");
            // With the fitting-table ids and 0x800021 filtered out, the only command left is
            // AGCO's submit, 0x800382.
            Assert.Equal(new long[] { 0x800382 }, session.SentFrom(mark).Select(c => c.CommandId).Where(id => (id & 0xFF0FFF) != 0x800001 && id != 0x800021));
        }

        [Fact]
        public void Ddm1OmniThresholdWordRisesOneOctaveIn16Dot16Per3Dot01dB()
        {
            using var session = new Session("ezairo-2.txt");
            session.Run("ReadCalibrationAction");
            session.Set("Programs.1.InputModule", "DdmModule");
            session.SetAction("WriteProgramToRamAction.ProgramIndexToWrite", "1");
            long OmniThresholdWord(string threshold)
            {
                session.Set("Programs.1.DdmModule.OmniThreshold_dBSPL", threshold);
                var mark = session.Stand.Received.Count;
                session.Run("WriteProgramToRamAction");
                // Shifting left 40 and then arithmetically right 40 sign-extends bit 23 of the
                // 24-bit seventh word.
                return (Words(session.SentFrom(mark), 0x800022)[6] << 40) >> 40;
            }

            // The two thresholds are 30 dB apart, and 30 / 3.01 × 65536 ≈ 653182.7. The range
            // allows rounding either way.
            Assert.InRange(OmniThresholdWord("80") - OmniThresholdWord("50"), 653182, 653184);
        }

        /// <summary>
        /// Reads calibration, writes program 1 and returns every command the stand received after
        /// the mark.
        /// </summary>
        private static List<ReceivedCommand> WriteProgram1(Session aid)
        {
            aid.Run("ReadCalibrationAction");
            aid.SetAction("WriteProgramAction.ProgramIndexToWrite", "1");
            var mark = aid.Stand.Received.Count;
            aid.Run("WriteProgramAction");
            return aid.Stand.Received.Skip(mark).ToList();
        }

        private static void Apply(Session aid, string setting, string input)
        {
            // For example, "CAS.MaximumGains_dB+=-5" gives the path
            // Programs.1.CAS.MaximumGains_dB, because TrimEnd removes the '+' left before '='.
            var path = "Programs.1." + setting.Substring(0, setting.IndexOf('=')).TrimEnd('+');
            // CAS. becomes AdroModule. when the device has that module, and Amplifier3Module.
            // otherwise.
            path = path.Replace("CAS.", aid.Device.Properties["Programs.1.AdroModule"] != PropertyItem.Null ? "AdroModule." : "Amplifier3Module.");
            var value = setting.Substring(setting.IndexOf('=') + 1);
            // Properties the device lacks, and properties of inputs that are not selected, are
            // skipped silently.
            if (aid.Device.Properties[path] == PropertyItem.Null || Unselected(path, input))
            {
                return;
            }
            if (setting.Contains("+="))
            {
                // A curve is a comma list of space-separated pairs, and only the second number of
                // each pair is shifted. For example, "1000 40" with -5 becomes "1000 35".
                value = string.Join(",", aid.Device.Properties[path].ValueAsString().Split(',').Select(p => p.Split(' '))
                    .Select(p => p[0] + " " + (decimal.Parse(p[1], CultureInfo.InvariantCulture) + decimal.Parse(value, CultureInfo.InvariantCulture))));
            }
            SerialisedPropertyItem.WriteValueToTarget(aid.Device.Properties[path], value);
        }

        /// <summary>
        /// True when the path names a selectable input module other than the chosen input. For
        /// example, input DdmModule makes McadmModule. paths unselected.
        /// </summary>
        private static bool Unselected(string path, string input) => SelectableInputs.Any(m => m != input && path.Contains(m + "."));

        /// <summary>Program 1's properties as text, decimals without trailing zeros, leaving out unselected input modules.</summary>
        private static Dictionary<string, string> ProgramValues(Device device, string input)
        {
            // Flattens program 1 and drops unselected inputs. It rewrites every number with a
            // decimal point without trailing zeros, so "2.50" becomes "2.5" and "60.0" becomes
            // "60", which keeps written and read values comparable.
            return ((PropertyGroup)device.Properties["Programs"]["1"]).Flatten("")
                .Where(kv => !Unselected(kv.Key, input))
                .ToDictionary(kv => kv.Key, kv => Regex.Replace(kv.Value.ValueAsString(), @"-?\d+\.\d+",
                    m => decimal.Parse(m.Value, CultureInfo.InvariantCulture).ToString("0.##########", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Returns the words of the last command with this id. Enumerable.Last throws if no such
        /// command was sent.
        /// </summary>
        private static IReadOnlyList<long> Words(IEnumerable<ReceivedCommand> sent, long commandId)
        {
            return sent.Last(c => c.CommandId == commandId).Words;
        }
    }
}
