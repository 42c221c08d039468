/*
 * Exercises the Ezairo module actions, from remote control to WNR presets, against sessions built
 * from Ezairo description files, and checks the conversion both ways. A typical test seeds the
 * words the stand answers for a read command id with Stand.Send, runs an action by name, and then
 * checks either the resulting properties or the words stored for a write command id. Tests whose
 * conversions depend on calibration run ReadCalibrationAction first. Out-of-range settings are
 * expected to throw, and some tests take a mark from Stand.Received.Count to show that a refused
 * action sent nothing after it.
 */
using System;
using System.IO;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Example;
using TorreVik.Eulear.Stubs;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    /// <summary>Jobs 25 to 36: the Ezairo module actions from remote control to WNR presets.</summary>
    public class EzairoModuleActionJobTests2
    {
        /// <summary>
        /// Returns the words the stand holds for this command id as an array, so Assert.Equal
        /// compares them element by element against an expected long array.
        /// </summary>
        private static long[] Words(Session session, long commandId) => session.Stand.StoredWords(commandId).ToArray();

        /// <summary>
        /// Pads the given words with zeros to 16, the block length that most write assertions below
        /// compare against; Block(1, 25) gives 1, 25 and fourteen zeros. With more than 16 words
        /// the array length would be negative and the call throws.
        /// </summary>
        private static long[] Block(params long[] words) => words.Concat(new long[16 - words.Length]).ToArray();

        // Job 25
        [Fact]
        public void RemoteControlReadsStateAndRequestsProgramAndVolume()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                // Seeded read answer: 0x20000 and 0x30000 come back as 12 and 18 dB, and 0xFE0000
                // as -12 dB. The volume words therefore count 6.02 dB steps in their upper bits
                // and are shown in whole decibels, while 0x10F comes back as a mask of 15.
                session.Stand.Send(0x801362, new long[] { 0x20000, 2, 0x30000, 0xFE0000, 0x10F });
                var read = session.Run("RemoteControlReadAction");
                // Run returns the action's output items as strings keyed by name, and the tuple
                // lets one assertion cover all five values.
                Assert.Equal(("12", "2", "18", "-12", "15"), (read["CurrentVolume_dB"], read["CurrentProgramIndex"], read["MaxVolume_dB"], read["MinVolume_dB"], read["ValidProgramsMask"]));

                session.SetAction("RemoteControlSetProgramAction.ProgramIndexToSet", "3");
                session.Run("RemoteControlSetProgramAction");
                // The set-program command puts 0x7FFFFF in the first word, where the volume-set
                // command below carries its value, and puts the program index 3 in the second
                // word.
                Assert.Equal(new long[] { 0x7FFFFF, 3 }, Words(session, 0x800362));
                session.SetAction("RemoteControlSetVolumeAction.VolumeToSet_dB", "-6.02");
                session.Run("RemoteControlSetVolumeAction");
                // -6.02 dB is one step down, which is 0xFF0000 as a 24-bit word, and now the
                // program word holds the 0x7FFFFF filler.
                Assert.Equal(new long[] { 0xFF0000, 0x7FFFFF }, Words(session, 0x800362));
            }
        }

        // Job 26
        [Fact]
        public void RockerSwitchReadsAndWritesModeAndThreshold()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                // The second word, 2, selects the long-press-release mode, and the third word, 25,
                // reads as 2.5 s, so the threshold counts tenths of a second.
                session.Stand.Send(0x8011A2, new long[] { 1, 2, 25 });
                session.Run("RockerSwitchReadAction");
                Assert.Equal("RockerSwitchMode.ShortPressVolumeLongPressReleaseProgram", session["GlobalModules.RockerSwitchModule.Mode"].ValueAsString());
                Assert.Equal(2.5m, session["GlobalModules.RockerSwitchModule.LongPressThreshold_s"].GetDecimal());

                // Program-only mode is mode word 1 with the sentinel threshold, and reads back as itself.
                session.Set("GlobalModules.RockerSwitchModule.Mode", "RockerSwitchMode.ShortPressProgram");
                session.Run("RockerSwitchWriteAction");
                // Program-only mode writes 0x7FFFFF in the threshold word instead of the 25 that a
                // 2.5 s threshold would give.
                Assert.Equal(Block(1, 1, 0x7FFFFF), Words(session, 0x8001A2));
                // A different mode is set first so the read that follows has to overwrite it.
                // After that read the threshold property still holds 2.5.
                session.Set("GlobalModules.RockerSwitchModule.Mode", "RockerSwitchMode.ShortPressVolumeLongPressProgram");
                session.Run("RockerSwitchReadAction");
                Assert.Equal("RockerSwitchMode.ShortPressProgram", session["GlobalModules.RockerSwitchModule.Mode"].ValueAsString());
                Assert.Equal(2.5m, session["GlobalModules.RockerSwitchModule.LongPressThreshold_s"].GetDecimal());

                session.Set("GlobalModules.RockerSwitchModule.LongPressThreshold_s", "12");
                // The mark lets the test show that a write refused for its 12 s threshold sends
                // nothing at all, not even part of the block.
                var mark = session.Stand.Received.Count;
                Assert.Throws<InvalidOperationException>(() => session.Run("RockerSwitchWriteAction"));
                Assert.Empty(session.SentFrom(mark));
            }
        }

        // Job 27
        [Fact]
        public void StandbyReadsAndWritesBeepLengthInFrames()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                // The words are the enabled word, the threshold, the number of beeps and the beep
                // length. The threshold 25 reads as 2.5 s and the beep length 25 as 100 ms, so the
                // beep word counts 4 ms frames.
                session.Stand.Send(0x801292, new long[] { 1, 25, 3, 25 });
                session.Run("StandbyReadAction");
                Assert.Equal(new[] { 2.5m, 3m, 100m }, new[] { "TimeThreshold_s", "NumberOfBeeps", "BeepLength_ms" }.Select(p => session["GlobalModules.StandbyModule." + p].GetDecimal()));

                session.Set("GlobalModules.StandbyModule.BeepLength_ms", "200");
                // 200 ms at 4 ms a frame is written as 50 frames, and the other three words keep
                // the values read above.
                session.Run("StandbyWriteAction");
                Assert.Equal(Block(1, 25, 3, 50), Words(session, 0x800292));

                // A beep count of zero is refused by the write.
                session.Set("GlobalModules.StandbyModule.NumberOfBeeps", "0");
                Assert.Throws<InvalidOperationException>(() => session.Run("StandbyWriteAction"));
            }
        }

        // Job 28
        [Fact]
        public void TelecoilAgcReadsLevelAndGainAgainstFrontCalibration()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                // The calibration must be read first, because the input level below subtracts the
                // mean front calibration.
                session.Run("ReadCalibrationAction");
                // In these words 0x100000 is 16 and 0x050000 is 5 in the upper bits.
                session.Stand.Send(0x810802, new long[] { 0x100000, 0x050000 });
                var read = session.Run("TelecoilAgcReadAction");
                // 16 * 3.01 less the mean front calibration (-102.71875 dB); the telecoil calibration gain is set, so no sensitivity is added.
                Assert.Equal("150.88", read["SmoothedInputLevel_dBSPL"]);
                // 5 units at 3.01 dB each give the 15.05 dB AGC gain. The level is 48.16 +
                // 102.71875 = 150.87875, shown to two places as 150.88.
                Assert.Equal("15.05", read["AgcGain_dB"]);
            }
        }

        // Job 29
        [Fact]
        public void TelecoilCalibrationReadsClippedGainAndWritesItInSixDbSteps()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                const string gain = "GlobalModules.TelecoilCalibrationModule.TelecoilCalibrationGain";
                // 0x060000 is six 6.02 dB steps, 36.12 dB, and the read clips it to 30 dB.
                session.Stand.Send(0x801812, new long[] { 0x060000 });
                session.Run("TelecoilCalibrationReadAction");
                Assert.Equal(30m, session[gain].GetDecimal());

                session.Set(gain, "-6.02");
                // -6.02 dB is written as one step down, 0xFF0000, in the first word of the block.
                session.Run("TelecoilCalibrationWriteAction");
                Assert.Equal(Block(0xFF0000), Words(session, 0x800812));

                // 31 dB lies above the clipped value the read gives, and the write refuses it.
                session.Set(gain, "31");
                Assert.Throws<InvalidOperationException>(() => session.Run("TelecoilCalibrationWriteAction"));
            }
        }

        // Job 30
        [Fact]
        public void TuneAlertsWriteTuneAndConfigAndReadHeader()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                session.SetAction("TuneAlertsWriteAction.EventName", "VolumeUp");
                session.Set("GlobalModules.TuneAlertsModule.VolumeUp.CustomId", "18");
                var mark = session.Stand.Received.Count;
                // CustomId 18 (0x12) lands in the header word 0x121: the id is shifted left four
                // bits and the low bit is set.
                session.Run("TuneAlertsWriteAction");
                // Event 6; header, then per note level, cos, sin, duration (90 ms = 23 frames of 64 bins at 16 kHz).
                var sent = session.SentFrom(mark);
                // The tune goes out as exactly these three commands, in this order.
                Assert.Equal(new long[] { 0x80D2F2, 0x84D2F2, 0x88D2F2 }, sent.Select(c => c.CommandId));
                // One frame of 64 bins at 16 kHz lasts 4 ms. 90 / 4 = 22.5, and the duration word
                // holds 23.
                Assert.Equal(new long[] { 0x121, 0xC5FE, 0x755500, 0x332800, 23 }, sent[0].Words.Take(5));

                session.Set("GlobalModules.TuneAlertsModule.InjectAtInput", "Boolean.True");
                session.Run("TuneAlertsWriteConfigAction");
                // InjectAtInput true writes 1 as the only nonzero word of the config block.
                Assert.Equal(Block(1), Words(session, 0xFC02F2));

                // The header 0x50 reads back as custom id 5 above the low four bits, with the low
                // bit clear, so the event is disabled.
                session.Stand.Send(0x8122F2, new long[] { 0x50 });
                session.SetAction("TuneAlertsReadHeaderAction.EventName", "Standby");
                session.Run("TuneAlertsReadHeaderAction");
                Assert.Equal("Boolean.False", session["GlobalModules.TuneAlertsModule.Standby.Enabled"].ValueAsString());
                Assert.Equal(5m, session["GlobalModules.TuneAlertsModule.Standby.CustomId"].GetDecimal());

                // 1048576 is 2^20, which would need 25 bits once shifted four places as in the
                // header above, and the write refuses it.
                session.Set("GlobalModules.TuneAlertsModule.VolumeUp.CustomId", "1048576");
                Assert.Throws<InvalidOperationException>(() => session.Run("TuneAlertsWriteAction"));
            }
        }

        /// <summary>
        /// With ezairo-2.txt the Program0 header is read from 0x8142F2, not from an id next to the
        /// 0x8122F2 used for Standby. The header 0x30 gives a disabled event with custom id 3.
        /// </summary>
        [Fact]
        public void TuneAlertsVariant3NumbersProgramEventsFromTen()
        {
            using (var session = new Session("ezairo-2.txt"))
            {
                session.Stand.Send(0x8142F2, new long[] { 0x30 });
                session.SetAction("TuneAlertsReadHeaderAction.EventName", "Program0");
                session.Run("TuneAlertsReadHeaderAction");
                Assert.Equal(("Boolean.False", 3m), (session["GlobalModules.TuneAlertsModule.Program0.Enabled"].ValueAsString(), session["GlobalModules.TuneAlertsModule.Program0.CustomId"].GetDecimal()));
            }
        }

        // Job 31
        [Fact]
        public void UsageLoggingWritesAndReadsTimesInLoggingPeriods()
        {
            using (var session = new Session("ezairo-2.txt"))
            {
                const string module = "LoggingModules.UsageLoggingModule.";
                session.Set(module + "Enabled", "Boolean.True");
                session.Set(module + "TotalTime_mins", "305");
                session.Set(module + "ActivationCount", "7");
                session.Set(module + "ProgramTimes_mins.3", "60");
                // 305 minutes is 20 whole 15-minute periods, with the remainder dropped. Program
                // 3's 60 minutes is 4 periods in the seventh word, which comes after the enabled
                // word, the total, the activation count and programs 0 to 2.
                session.Run("UsageLoggingWriteAction");
                // 15-minute logging periods, 4 programs.
                Assert.Equal(Block(1, 20, 7, 0, 0, 0, 4), Words(session, 0x800202));

                // 30 periods read back as 450 minutes and program 0's 8 periods as 120 minutes. No
                // word is seeded for program 3, so it reads 0.
                session.Stand.Send(0x801202, new long[] { 1, 30, 9, 8 });
                session.Run("UsageLoggingReadAction");
                Assert.Equal(new[] { 450m, 9m, 120m, 0m }, new[] { "TotalTime_mins", "ActivationCount", "ProgramTimes_mins.0", "ProgramTimes_mins.3" }.Select(p => session[module + p].GetDecimal()));
            }
        }

        // Job 32
        [Fact]
        public void VoicePromptsAllNineActions()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                // ExecuteAction is called directly to get the raw item list. The first two items
                // read 2048 and 8, and the third is a group whose entries name the events; here
                // that is only LowBatteryWarning.
                var info = session.Eulear.ExecuteAction("VoicePromptsGetInfoAction", session.Device).ToList();
                Assert.Equal(new[] { "2048", "8" }, info.Take(2).Select(i => i.ValueAsString()));
                Assert.Equal(new[] { "LowBatteryWarning" }, ((PropertyGroup)info[2]).Select(e => e.Identifier));

                // The seeded 1 reads as InjectAtInput true, and writing false afterwards stores
                // the single word 0.
                session.Stand.Send(0x806352, new long[] { 1 });
                session.Run("VoicePromptsReadInputInjectAction");
                Assert.Equal("Boolean.True", session["VoicePromptsModule.InjectAtInput"].ValueAsString());
                session.Set("VoicePromptsModule.InjectAtInput", "Boolean.False");
                session.Run("VoicePromptsWriteInputInjectAction");
                Assert.Equal(new long[] { 0 }, Words(session, 0x807352));

                session.SetAction("VoicePromptsReadHeaderAction.EventName", "LowBatteryWarning");
                session.Run("VoicePromptsReadHeaderAction");
                Assert.Equal(-10m, session["VoicePromptsModule.LowBatteryWarning.Volume_dB"].GetDecimal());

                // Program0 is event 1: enabled with 12 dBFS, one block, the volume word, custom id, then six 4-bit samples a word.
                session.SetAction("VoicePromptsWriteAction.EventName", "Program0");
                // resize: true lets the sample array take eight entries.
                session.SetAction("VoicePromptsWriteAction.VoicePromptSamples", "1,2,3,4,5,6,7,8", resize: true);
                session.Set("VoicePromptsModule.Program0.CustomId", "5");
                session.Set("VoicePromptsModule.Program0.Volume_dB", "12");
                session.Run("VoicePromptsWriteAction");
                // Samples 1 to 8 pack as 0x123456 and 0x780000: six 4-bit samples per 24-bit word,
                // with the last word zero-filled.
                Assert.Equal(Block(0x19, 1, 0x4026E7, 5, 0x123456, 0x780000), Words(session, 0x810352));

                // Enabled state and volume rewrite the header read back from event 0.
                session.Set("VoicePromptsModule.LowBatteryWarning.Enabled", "Boolean.False");
                session.SetAction("VoicePromptsSetEnabledStateAction.EventName", "LowBatteryWarning");
                session.Run("VoicePromptsSetEnabledStateAction");
                Assert.Equal(Block(0x1EC, 1, 0x051884), Words(session, 0x800352));
                session.Set("VoicePromptsModule.LowBatteryWarning.Volume_dB", "6");
                session.SetAction("VoicePromptsSetVolumeAction.EventName", "LowBatteryWarning");
                session.Run("VoicePromptsSetVolumeAction");
                Assert.Equal(Block(0x00D, 1, 0x2026F3), Words(session, 0x800352));

                var mark = session.Stand.Received.Count;
                session.SetAction("VoicePromptsPlayAction.EventName", "Program0");
                session.Run("VoicePromptsPlayAction");
                session.SetAction("VoicePromptsClearAction.EventName", "Program0");
                session.Run("VoicePromptsClearAction");
                // Playing and clearing Program0 each send exactly one command, play first, under
                // two distinct ids.
                Assert.Equal(new long[] { 0x815352, 0x814352 }, session.SentFrom(mark).Select(c => c.CommandId));
            }
        }

        [Fact]
        public void VoicePromptsRefuseUnwrittenEventsAndAFullTable()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                session.SetAction("VoicePromptsReadHeaderAction.EventName", "Program0");
                // Program0 has not been written on the device, so reading its header throws.
                Assert.Throws<InvalidOperationException>(() => session.Run("VoicePromptsReadHeaderAction"));

                // Eight events written of at most eight: a new event is refused, a written one may be rewritten.
                session.Stand.Send(0x803352, new long[] { 0xFF, 8, 1036 });
                session.SetAction("VoicePromptsWriteAction.EventName", "Program7");
                // Program7 would be a ninth event, so the write is refused.
                Assert.Throws<InvalidOperationException>(() => session.Run("VoicePromptsWriteAction"));
                session.SetAction("VoicePromptsWriteAction.EventName", "Program6");
                // Program6 is among the eight already counted, so it may be written again. Its
                // header word then reads 0x1ED.
                session.Run("VoicePromptsWriteAction");
                Assert.Equal(0x1ED, Words(session, 0x870352)[0]);
            }
        }

        // Job 33
        [Fact]
        public void VolumeLearningWritesAndReadsBackPerProgramSettings()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                const string programs = "LoggingModules.VolumeLearningModule.Programs.";
                session.Set("LoggingModules.VolumeLearningModule.Enabled", "Boolean.True");
                session.Set(programs + "0.LearnedVolume_dB", "-6");
                session.Set(programs + "1.TimeConstant_mins", "60");
                session.Set(programs + "2.PercentOfMinimumVolume", "50");
                session.Run("VolumeLearningWriteAction");
                // A learned volume of -6 dB goes into program 0's first word as 0xFF00DA.
                Assert.Equal(0xFF00DA, Words(session, 0x8043E2)[0]);
                // 50 percent of minimum volume goes into the third word of 0x8023E2 as 0x200000.
                Assert.Equal(0x200000, Words(session, 0x8023E2)[2]);

                // The device answers the read ids (write id + 0x20000) with what was written; reset the properties first.
                foreach (var id in new long[] { 0x8003E2, 0x8013E2, 0x8023E2, 0x8033E2, 0x8043E2 })
                {
                    // Each read id is answered with the whole block stored for its write id, so
                    // the read parses exactly what the write produced.
                    session.Stand.Send(id + 0x20000, Words(session, id));
                }
                // The properties are zeroed so the assertion can only pass if the read restores
                // them.
                session.Set(programs + "0.LearnedVolume_dB", "0");
                session.Set(programs + "1.TimeConstant_mins", "0");
                session.Set(programs + "2.PercentOfMinimumVolume", "0");
                session.Run("VolumeLearningReadAction");
                // Program 3's time constant was never set, and it reads back as 2160.
                Assert.Equal(new[] { -6m, 60m, 50m, 2160m }, new[] { "0.LearnedVolume_dB", "1.TimeConstant_mins", "2.PercentOfMinimumVolume", "3.TimeConstant_mins" }.Select(p => session[programs + p].GetDecimal()));
            }
        }

        // Job 34
        [Fact]
        public void WdrcLiveReadingsConvertSeededWords()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                // Every 12-bit field 16: 3.01 dB on the input scale, 6.02 dB on the gain scale.
                foreach (var id in new long[] { 0x8100B2, 0x8110B2, 0x8120B2, 0x8130B2, 0x8140B2, 0x8150B2, 0x8160B2, 0x8170B2, 0x8180B2 })
                {
                    // 0x010010 holds two 12-bit fields of 16 each. Every read id is answered with
                    // 64 such words.
                    session.Stand.Send(id, Enumerable.Repeat(0x010010L, 64).ToArray());
                }
                // Bin 0: front calibration -104 dB, output calibration 112 dB, FFT gain 66.22 dB for 64 bins, bin gain 20 dB.
                var expected = new (string Action, string Item, string First)[]
                {
                    ("WdrcGetBinInputsAction", "BinInputLevels_dBSPL", "41"),
                    ("WdrcGetBin2ccCouplerGainsAction", "Bin2ccCouplerGains_dB", "86"),
                    ("WdrcGetBinInputsAnd2ccCouplerGainsAction", "Bin2ccCouplerGains_dB", "86"),
                    ("WdrcGetChannelInputsAction", "ChannelInputLevels_dBSPL", "40"),
                    ("WdrcGetChannel2ccCouplerGainsAction", "Channel2ccCouplerGains_dB", "26"),
                    ("WdrcGetChannelInputsAnd2ccCouplerGainsAction", "ChannelInputLevels_dBSPL", "40"),
                    ("WdrcGetChannelOutputsAction", "ChannelOutputLevels_dBSPL", "125"),
                    ("WdrcGetChannelGainsAction", "ChannelGains_dB", "6"),
                    ("WdrcGetChannelOutputsAndGainsAction", "ChannelGains_dB", "6"),
                };
                foreach (var (action, item, first) in expected)
                {
                    // Putting the action name in both tuples makes a failure name the action. For
                    // the bin input, 3.01 + 104 - 66.22 = 40.79, which is shown as 41.
                    Assert.Equal((action, first), (action, session.Run(action)[item].Split(',')[0]));
                }
                // The combined bin action also returns all 64 bin input levels, one for each bin.
                Assert.Equal(64, session.Run("WdrcGetBinInputsAnd2ccCouplerGainsAction")["BinInputLevels_dBSPL"].Split(',').Length);
            }
        }

        [Fact]
        public void WdrcCombinedChannelReadingsTakeGainsAfterThePaddedBlock()
        {
            using (var session = new Session("ezairo-1.txt"))
            {
                session.Run("ReadCalibrationAction");
                // Three channels are used, starting at bins 0, 10 and 30.
                session.Set("Programs.0.WdrcModule.NumberOfActiveChannels", "3");
                session.Set("Programs.0.WdrcModule.Channels.1.StartBin", "10");
                session.Set("Programs.0.WdrcModule.Channels.2.StartBin", "30");
                // Three channels read as four a block: outputs/inputs in words 0-1, gains (16, 32, 48) in words 2-3.
                var words = new long[] { 0, 0, 0x020010, 0x000030 };
                session.Stand.Send(0x8180B2, words);
                session.Stand.Send(0x8150B2, words);
                // The fields are read low 12 bits first, so 0x020010 gives 16 then 32, and
                // 0x000030 gives 48. At 6.02 dB per 16 these are 6.02, 12.04 and 18.06, shown as
                // 6, 12 and 18.
                Assert.Equal("6,12,18", session.Run("WdrcGetChannelOutputsAndGainsAction")["ChannelGains_dB"]);
                // The same gain fields give 2cc coupler gains exactly 20 dB above the channel
                // gains.
                Assert.Equal("26,32,38", session.Run("WdrcGetChannelInputsAnd2ccCouplerGainsAction")["Channel2ccCouplerGains_dB"]);

                session.SetAction("WdrcGetChannelGainsAction.ProgramIndexToUse", "8");
                // Program index 8 is refused here with ArgumentException, not
                // InvalidOperationException.
                Assert.Throws<ArgumentException>(() => session.Run("WdrcGetChannelGainsAction"));
            }
        }

        // Job 35
        [Fact]
        public void WdrcAcclimatisationLoggingWritesAndReadsBack()
        {
            using (var session = new Session("ezairo-5.txt"))
            {
                const string module = "LoggingModules.WdrcAcclimatisationLoggingModule.";
                session.Set(module + "Enabled", "Boolean.True");
                session.Set(module + "AdaptionTime_s", "7200");
                session.Set(module + "CurrentPercentLevel", "50");
                // The 7200 s adaption time is written as 2^23 × 600 / 7200 = 699050.67, stored as
                // 699051 (0xAAAAB). 50 percent is 0x400000, half of 2^23.
                session.Run("WdrcAcclimatisationLoggingWriteAction");
                // 10-minute logging period: 2^23 * 600 / 7200.
                Assert.Equal(Block(1, 0xAAAAB, 0x400000), Words(session, 0x8012A2));

                // The written block is echoed to the read id, and both properties are zeroed so
                // the read has to restore them.
                session.Stand.Send(0x8002A2, Words(session, 0x8012A2));
                session.Set(module + "AdaptionTime_s", "0");
                session.Set(module + "CurrentPercentLevel", "0");
                session.Run("WdrcAcclimatisationLoggingReadAction");
                Assert.Equal(new[] { 7200m, 50m }, new[] { "AdaptionTime_s", "CurrentPercentLevel" }.Select(p => session[module + p].GetDecimal()));

                session.Set(module + "CurrentPercentLevel", "101");
                // 101 percent is refused by the write.
                Assert.Throws<InvalidOperationException>(() => session.Run("WdrcAcclimatisationLoggingWriteAction"));
            }
        }

        // Job 36
        [Fact]
        public void WnrAdvancedSetValuesToPresetSetsOneProgram()
        {
            // This session is built with the "WnrAdvanced" option, so the programs carry
            // WnrAdvancedModule.
            using (var session = new Session("ezairo-1.txt", "ezairo", Session.Key, "WnrAdvanced"))
            {
                session.SetAction("WnrAdvancedSetValuesToPresetAction.SuppressionStrength", "WnrSuppressionStrength.VeryStrong");
                session.SetAction("WnrAdvancedSetValuesToPresetAction.ProgramIndexToSet", "1");
                session.Run("WnrAdvancedSetValuesToPresetAction");
                // 2000 Hz over 125 Hz bins; ratios 6.0 and 2.5; thresholds 60 and knee points 50 dB SPL.
                var module = session["Programs.1.WnrAdvancedModule"];
                // 2000 Hz over 125 Hz bins is 16 bins. The thresholds and knee points are checked
                // at one index each.
                Assert.Equal(new[] { 16m, 6.0m, 2.5m, 60m, 50m }, new[] { "NumberOfLowFrequencySuppressionBins", "LowFrequencyCompressionRatio", "HighFrequencyCompressionRatio", "SingleMicDetectionThresholds_dBSPL.5", "CompressionKneePoints_dBSPL.63" }.Select(p => module[p].GetDecimal()));
                // Program 0 was not chosen and keeps a knee point of 60 dB rather than the
                // preset's 50.
                Assert.Equal(60m, session["Programs.0.WnrAdvancedModule.CompressionKneePoints_dBSPL.0"].GetDecimal());

                session.SetAction("WnrAdvancedSetValuesToPresetAction.ProgramIndexToSet", "8");
                // Program index 8 is refused here with InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => session.Run("WnrAdvancedSetValuesToPresetAction"));
            }
        }
    }
}
