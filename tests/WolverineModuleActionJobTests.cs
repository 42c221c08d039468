/*
 * Tests wolverine module actions end to end: each test seeds the simulated device's reply with
 * Stand.Send and words packed by Pack20, runs an action through Session, and checks the decoded
 * values or the commands recorded after a mark, whose data is compared with Frame. Levels are
 * scaled per 4096 of a word, 3.01 dB for magnitudes and 6.02 dB for gains. Several tests call
 * ReadCalibrationAction first because the conversions add or remove the calibration of
 * wolverine-1.txt. Module versions differ between device files and change the encodings, so each
 * test picks the file whose version it checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    /// <summary>
    /// Wolverine module actions (jobs 18, 21, 25, 30, 31, 32, 37, 38). Live readings and stored data are seeded
    /// in the stand-in as 20-bit words packed as the device sends them; calibration of wolverine-1.txt in bins
    /// 0..2: output -115 dB (DSP level in dB = dB SPL + output calibration, so full scale is 115 dB SPL), gain 15 dB,
    /// mic delay 20 (0.1 us).
    /// </summary>
    public class WolverineModuleActionJobTests
    {
        [Fact]
        public void AdmReadsMicWeighting()
        {
            using var s = new Session("wolverine-2.txt", "voyageur");
            // The weighting word counts 2^19 as one: 0x40000 is 2^18, read as 0.5.
            s.Stand.Send(0x42D, Pack20(0x40000));
            Assert.Equal("0.5", s.Run("AdmReadMicWeightingAction")["MicWeighting"]);
            s.Stand.Send(0x42D, Pack20(0x90000)); // above 1 is reported as 0
            // 0x90000 / 2^19 = 1.125.
            Assert.Equal("0", s.Run("AdmReadMicWeightingAction")["MicWeighting"]);
        }

        [Fact]
        public void AdroLiveReadingsScaleTheWordsAndRemoveCalibration()
        {
            using var s = new Session("wolverine-1.txt");
            // This read supplies the -115 dB output calibration and the 15 dB gain that the
            // expected bins depend on.
            s.Run("ReadCalibrationAction");
            // One seeded block is in place before every read in the loop.
            s.Stand.Send(0x43FD, Pack20(4096, -4096, 8192)); // first live block: bins 0..2
            var expected = new Dictionary<string, (long Latch, string Item, string Bins)>
            {
                // 3.01 dB per 4096 minus output cal -115 dB: 3.01 + 115, -3.01 + 115, 6.02 + 115
                ["CasReadAudibilityEstimatesAction"] = (0x440D, "AudibilityEstimates_dB", "118,112,121"),
                ["CasReadComfortEstimatesAction"] = (0x420D, "ComfortEstimates_dB", "118,112,121"),
                ["CasReadInstantaneousMagnitudesAction"] = (0x480D, "InstantaneousMagnitudes_dB", "118,112,121"),
                ["CasReadMolGainsAction"] = (0x400D, "MolGains_dB", "6,-6,12"),
                ["CasReadGainsAction"] = (0x460D, "Gains_dB", "-9,-21,-3"),
                // magnitudes as above minus gains 0 - 15 dB (the gain half starts in a later block)
                ["CasReadInstantaneousInputLevelsAction"] = (0x4A0D, "InstantaneousInputLevels_dB", "133,127,136"),
            };
            // MolGains use 6.02 dB per 4096 with no calibration (4096 gives 6), and Gains subtract
            // the 15 dB gain from that (6 - 15 = -9, -6 - 15 = -21).
            foreach (var (action, (latch, item, bins)) in expected)
            {
                var mark = s.Stand.Received.Count;
                var values = s.Run(action)[item].Split(',');
                // Each reading holds 64 bins; only the first three are checked.
                Assert.Equal(64, values.Length);
                Assert.Equal(bins, string.Join(",", values.Take(3)));
                // The first command each action sends is the latch id listed in the table.
                Assert.Equal(latch, s.SentFrom(mark)[0].CommandId);
            }
        }

        [Fact]
        public void AdroGainReadingsRemoveTheGainAdjustOfTheChosenProgramsInputModule()
        {
            using var s = new Session("wolverine-1.txt");
            s.Run("ReadCalibrationAction");
            s.Stand.Send(0x43FD, Pack20(4096));
            // Switching program 1 to DDM brings that module's mic delay into the gain adjust the
            // next reads remove.
            s.Set("Programs.1.InputModule", "DdmModule");
            // Both reading actions are pointed at program 1 so they use the DDM adjust.
            s.SetAction("CasReadGainsAction.ProgramIndexToGetInputModeDataFrom", "1");
            s.SetAction("CasReadInstantaneousInputLevelsAction.ProgramIndexToGetInputModeDataFrom", "1");
            // DDM mic delay 20 at 16000 Hz = 0.032 samples: adjust 20 log10(1 / 0.032) = 30 dB
            Assert.StartsWith("-39,", s.Run("CasReadGainsAction")["Gains_dB"]);
            // input level: magnitude 3.01 + 115 = 118 minus gain (word 0) 0 - 15 - 30 = -45
            Assert.StartsWith("163,", s.Run("CasReadInstantaneousInputLevelsAction")["InstantaneousInputLevels_dB"]);
        }

        [Fact]
        public void IssReadsGainReduction()
        {
            using var s = new Session("wolverine-3.txt", "wolverine-i2c");
            // The reduction is 6.02 dB per 4096 with the sign turned: 8192 gives -12.
            s.Stand.Send(0xFD, Pack20(8192));
            Assert.Equal("-12", s.Run("IssReadGainReductionAction")["GainReduction_dB"]);
            // Pack20 keeps the low 20 bits of -4096 (0xFF000), which the action reads as negative,
            // giving 6.
            s.Stand.Send(0xFD, Pack20(-4096)); // the word is signed
            Assert.Equal("6", s.Run("IssReadGainReductionAction")["GainReduction_dB"]);
        }

        [Fact]
        public void MtsStimulatesTheTonesAndStops()
        {
            using var s = new Session("wolverine-1.txt");
            s.Run("ReadCalibrationAction");
            s.SetAction("MtsStimulateAction.ReferenceTone_Hz", "2000");
            s.SetAction("MtsStimulateAction.Duration_ms", "5");
            var mark = s.Stand.Received.Count;
            s.Run("MtsStimulateAction");
            s.Run("MtsStopAction");
            var sent = s.SentFrom(mark);
            // Stimulate sends three commands and stop sends two; the first of these and both stop
            // commands use 0xDF.
            Assert.Equal(new long[] { 0xDF, 0x1A, 0x0A, 0xDF, 0xDF }, sent.Select(c => c.CommandId));
            // start; tones f / 16000 * 128 = 16, 4, 12; level 80 dB with output cal -115 + 2 (bin 16) = -113 dB:
            // 2^23 2^(((80 - 4.8 - 113) / 3.01 - 9 + 1) / 2) = 2^12.72 = 6751; 5 ms = 80 samples + 1024
            Assert.Equal(Frame(1, 16, 4, 12, 6751, 1104), sent[0].Words);
            // Stop sends two all-zero frames.
            Assert.Equal(Frame(0), sent[3].Words);
            Assert.Equal(Frame(0), sent[4].Words);

            // 6.02 dB more doubles the level word (6751.2 * 2 = 13502.4)
            s.SetAction("MtsStimulateAction.Level_dB", "86.02");
            // Only the level word changes; the tones and the duration keep the values set earlier.
            mark = s.Stand.Received.Count;
            s.Run("MtsStimulateAction");
            Assert.Equal(Frame(1, 16, 4, 12, 13502, 1104), s.SentFrom(mark)[0].Words);
        }

        [Fact]
        public void RemoteControlReadsStateAndSetsProgramAndVolumeStep()
        {
            using var s = new Session("wolverine-2.txt");
            // The dB words scale at 6.02 per 4096 and are rounded: -8192 gives -12, 1024 gives 2
            // (from 1.505), -16384 gives -24; the program word 2 reads back as index 1.
            s.Stand.Send(0x64F, Pack20(-8192, 1024, 4096, -16384, 4, 2, 15, 450));
            var state = s.Run("RemoteControlReadAction");
            Assert.Equal("-12 2 6 -24 4 1 15 1321", string.Join(" ", new[] { "CurrentVolume_dB", "VolumeStepSize_dB", "MaxVolume_dB",
                "MinVolume_dB", "TotalNumberOfPrograms", "CurrentProgramIndex", "ValidProgramsMask", "BatteryLevel_mV" }.Select(k => state[k])));

            s.SetAction("RemoteControlSetProgramAndVolumeStepAction.ProgramIndexToSet", "2");
            s.SetAction("RemoteControlSetProgramAndVolumeStepAction.VolumeStepToSet_dB", "-3");
            var mark = s.Stand.Received.Count;
            s.Run("RemoteControlSetProgramAndVolumeStepAction");
            // The set action sends exactly one command.
            var sent = Assert.Single(s.SentFrom(mark));
            Assert.Equal(0x24F, sent.CommandId);
            // The volume step goes out as -3, and program index 2 goes out as 3, one above the
            // index, matching the read above.
            Assert.Equal(Frame(-3, 3), sent.Words);
        }

        [Fact]
        public void TuneAlertsReadHeaderWriteAndPlay()
        {
            using var s = new Session("wolverine-1.txt");
            s.Run("ReadCalibrationAction");
            s.Stand.Send(0x12F, Pack20(0x30)); // Program0 header: disabled, custom id 3
            s.Run("TuneAlertsReadHeaderAction");
            // The header has enabled in bit 0 and the custom id from bit 4, so 0x30 gives disabled
            // with id 3.
            Assert.Equal("Boolean.False", s["GlobalModules.TuneAlertsModule.Program0.Enabled"].ValueAsString());
            Assert.Equal("3", s["GlobalModules.TuneAlertsModule.Program0.CustomId"].ValueAsString());

            const string program1 = "GlobalModules.TuneAlertsModule.Program1.";
            // Custom id 5 with enabled set gives the header word 0x51 (5 << 4 | 1) in the first
            // frame.
            s.Set(program1 + "CustomId", "5");
            s.Set(program1 + "Notes.0.Level_dB", "76.02");
            s.Set(program1 + "Notes.0.Frequency_Hz", "4000");
            s.Set(program1 + "Notes.0.Duration_ms", "100");
            // Notes 1 and 2 are zeroed so only note 0 carries a tone.
            foreach (var item in new[] { "Level_dB", "Frequency_Hz", "Duration_ms" })
            {
                s.Set(program1 + "Notes.1." + item, "0");
                s.Set(program1 + "Notes.2." + item, "0");
            }
            // Program1 picks event 1 for the write, and the play action is given LowBatteryWarning
            // so its command can be checked on its own.
            s.SetAction("TuneAlertsWriteAction.EventName", "Program1");
            s.SetAction("TuneAlertsPlayAction.EventName", "LowBatteryWarning");
            var mark = s.Stand.Received.Count;
            s.Run("TuneAlertsWriteAction");
            s.Run("TuneAlertsPlayAction");
            var sent = s.SentFrom(mark);
            // event 1 at 0x52F | 1 << 11; header + 10 notes of 3 words in batches of 11 after the batch index
            Assert.Equal(new long[] { 0xD2F, 0xD2F, 0xD2F, 0x252F }, sent.Select(c => c.CommandId));
            // level 76.02 dB with output cal -115 + 3 (bin 32) = -112 dB: 2^19 2^(((76.02 - 112) / 3.01 - 9 + 1) / 2) = 520
            // (the default 70 dB gives 260); coefficient -2^17 (2 - 2 cos(pi / 2)) = 0xC0000; 100 ms = 1600 samples
            Assert.Equal(Frame(0, 0x51, 520, 0xC0000, 1600), sent[0].Words);
            // The header plus 30 note words makes 31 words, which needs three batches of 11; the
            // third batch starts with index 2.
            Assert.Equal(Frame(2), sent[2].Words);
            // The play command carries one word with all 20 bits set.
            Assert.Equal(Frame(0xFFFFF), sent[3].Words);
        }

        [Fact]
        public void UsageLoggingReadsTimesInLoggingPeriods()
        {
            using var s = new Session("wolverine-1.txt", "voyageur");
            // The words are enabled, 12 periods in total, 5 activations and four program times in
            // periods; at 10 min a period, 12 gives 120 min and 1..4 give 10..40.
            s.Stand.Send(0x4BF, Pack20(1, 12, 5, 1, 2, 3, 4)); // logging period 10 min
            s.Run("UsageLoggingReadAction");
            Assert.Equal("Boolean.True 120 5 10,20,30,40", string.Join(" ", new[] { "Enabled", "TotalTime_mins", "ActivationCount" }
                .Select(k => s["LoggingModules.UsageLoggingModule." + k].ValueAsString()))
                + " " + string.Join(",", Enumerable.Range(0, 4).Select(p => s["LoggingModules.UsageLoggingModule.ProgramTimes_mins." + p].ValueAsString())));
        }

        [Fact]
        public void VoicePromptsWriteReadPlaySetAndGetMaxSamples()
        {
            using var s = new Session("wolverine-1.txt");
            s.Stand.Send(0x7D3F, Pack20(100)); // max blocks
            Assert.Equal("5980", s.Run("VoicePromptsGetMaxSamplesAction")["MaxNumberOfSamples"]);

            // At version 2.2, -6 dB encodes as 10^(-27 / 20) 2^19 = 23419.
            s.Stand.Send(0x413F, Pack20(1, 2, 23419, 7)); // LowBatteryWarning header; version 2.2: volume 10^((v - 21) / 20) 2^19
            s.Run("VoicePromptsReadHeaderAction");
            Assert.Equal("Boolean.True -6 7", string.Join(" ", new[] { "Enabled", "Volume_dB", "CustomId" }
                .Select(k => s["VoicePromptsModule.LowBatteryWarning." + k].ValueAsString())));

            // -4 dB encodes as 10^(-25 / 20) 2^19 = 29483, the third word of the first frame.
            s.Set("VoicePromptsModule.Program1.Volume_dB", "-4");
            s.Set("VoicePromptsModule.Program1.CustomId", "9");
            s.SetAction("VoicePromptsWriteAction.EventName", "Program1");
            // Resize lets 45 samples set the argument's length; at five per word they fill nine
            // words, so the header and eight sample words make the first command and the ninth
            // word, 0x9ABCD, goes in the second.
            SerialisedPropertyItem.WriteValueToTarget(s.Device.Actions["VoicePromptsWriteAction.VoicePromptSamples"],
                string.Join(",", Enumerable.Range(1, 45).Select(i => i % 16)), true);
            s.SetAction("VoicePromptsPlayAction.EventName", "Program1");
            var mark = s.Stand.Received.Count;
            s.Run("VoicePromptsWriteAction");
            s.Run("VoicePromptsPlayAction");
            s.Set("VoicePromptsModule.LowBatteryWarning.Enabled", "Boolean.False");
            s.Run("VoicePromptsSetEnabledStateAction");
            s.Set("VoicePromptsModule.LowBatteryWarning.Volume_dB", "-8");
            s.Run("VoicePromptsSetVolumeAction");
            var sent = s.SentFrom(mark);
            // Each set action first sends the command the header read uses (0x413F), then 0x13F
            // with the new header; the 2 and 7 in those frames come from the seeded header.
            Assert.Equal(new long[] { 0x93F, 0x393F, 0x3D3F, 0x413F, 0x13F, 0x413F, 0x13F }, sent.Select(c => c.CommandId));
            // enabled, 2 blocks, volume, custom id, then 4-bit samples five to a word, first in the top nibble
            Assert.Equal(Frame(1, 2, 29483, 9, 0x12345, 0x6789A, 0xBCDEF, 0x01234, 0x56789, 0xABCDE, 0xF0123, 0x45678), sent[0].Words);
            Assert.Equal(Frame(0x9ABCD), sent[1].Words);
            Assert.Equal(Frame(2), sent[2].Words);
            Assert.Equal(Frame(0, 2, 23419, 7), sent[4].Words);
            // -8 dB encodes as 10^(-29 / 20) 2^19 = 18602.
            Assert.Equal(Frame(1, 2, 18602, 7), sent[6].Words);
        }

        [Fact]
        public void ModuleVersionsChooseVolumeEncodingAndTuneAlertEvents()
        {
            using (var s = new Session("wolverine-2.txt"))
            {
                s.Stand.Send(0x413F, Pack20(1, 2, 23419, 7)); // version 1.1: volume 10^(v / 20) 2^19
                s.Run("VoicePromptsReadHeaderAction");
                // Version 1.1 has no 21 dB offset: 20 log10(23419 / 2^19) = -27.
                Assert.Equal("-27", s["VoicePromptsModule.LowBatteryWarning.Volume_dB"].ValueAsString());
                s.Stand.Send(0x413F, Pack20(0)); // an all-zero header reads as disabled
                s.Run("VoicePromptsReadHeaderAction");
                Assert.Equal("Boolean.False 0", s["VoicePromptsModule.LowBatteryWarning.Enabled"].ValueAsString() + " "
                    + s["VoicePromptsModule.LowBatteryWarning.Volume_dB"].ValueAsString());

                s.SetAction("TuneAlertsPlayAction.EventName", "Volume"); // version 1.1: event 8
                var mark = s.Stand.Received.Count;
                s.Run("TuneAlertsPlayAction");
                // Event 8 sets 8 << 11 = 0x4000 on 0x52F, giving 0x452F.
                Assert.Equal(0x452F, Assert.Single(s.SentFrom(mark)).CommandId);
            }
            using (var s = new Session("wolverine-1.txt"))
            {
                // version 2.2 has VolumeUp/Down/Min/Max instead of Volume
                Assert.Throws<InvalidOperationException>(() => s.SetAction("TuneAlertsPlayAction.EventName", "Volume"));
                s.SetAction("TuneAlertsPlayAction.EventName", "VolumeMax");
                var mark = s.Stand.Received.Count;
                s.Run("TuneAlertsPlayAction");
                // VolumeMax is event 11 here: 0x52F | 11 << 11 = 0x5D2F.
                Assert.Equal(0x5D2F, Assert.Single(s.SentFrom(mark)).CommandId);
            }
        }

        [Fact]
        public void RefusedInputAndDisabledLogSendOrSetNothing()
        {
            using var s = new Session("wolverine-1.txt");
            s.Run("ReadCalibrationAction");
            // At a 16000 Hz rate the limit is 8000 Hz, so 8001 is just above it.
            s.SetAction("MtsStimulateAction.ThirdTone_Hz", "8001"); // above Nyquist
            var mark = s.Stand.Received.Count;
            // The refusal is thrown before any command goes out.
            Assert.Throws<ArgumentException>(() => s.Run("MtsStimulateAction"));
            Assert.Empty(s.SentFrom(mark));

            s.Stand.Send(0x4BF, Pack20(0, 12, 5, 1, 2, 3, 4)); // logging disabled: the rest is not taken
            s.Run("UsageLoggingReadAction");
            // Enabled reads false and the total stays 0, although 12 periods were sent.
            Assert.Equal("Boolean.False 0", s["LoggingModules.UsageLoggingModule.Enabled"].ValueAsString() + " "
                + s["LoggingModules.UsageLoggingModule.TotalTime_mins"].ValueAsString());
        }

        /// <summary>20-bit words as bytes, one little-endian bit stream (two words in five bytes).</summary>
        private static long[] Pack20(params long[] words)
        {
            var bytes = new List<long>();
            long bits = 0;
            var count = 0;
            foreach (var word in words)
            {
                // The mask keeps the low 20 bits, so a negative word goes out as its 20-bit two's
                // complement (-4096 becomes 0xFF000), placed above the bits still pending.
                bits |= (word & 0xFFFFF) << count;
                // Whole bytes go out low first and the remainder is kept: the first word leaves 4
                // bits after two bytes, and the second brings that to 24 bits for three more, so
                // two words take five bytes.
                for (count += 20; count >= 8; count -= 8, bits >>= 8)
                {
                    bytes.Add(bits & 0xFF);
                }
            }
            // An odd number of words leaves 4 bits over, which are flushed as a last byte.
            if (count > 0)
            {
                bytes.Add(bits & 0xFF);
            }
            return bytes.ToArray();
        }

        /// <summary>A command's data as the connection sends it: packed words zero-padded to 32 bytes.</summary>
        private static long[] Frame(params long[] words) => Pack20(words).Concat(new long[32]).Take(32).ToArray();
    }
}
