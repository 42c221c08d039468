using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;
using Xunit;

namespace TorreVik.Eulear.Tests
{
    /// <summary>
    /// Ezairo module actions (jobs 13 to 24). Live readings are seeded in the stand-in under the ids the actions
    /// read; a read of what a write stores gets the written words copied to its read id (a fresh session, so the
    /// library's command history does not answer instead of the device).
    /// </summary>
    public class EzairoModuleActionJobTests
    {
        [Fact]
        public void BleUtilitiesReadAndWriteTheStateAndSendAdvertisingNotificationAndReboot()
        {
            using var s = new Session("ezairo-1.txt");
            // The state read runs before the mark, so only the four writes below are counted.
            s.Run("ReadBleModuleStateAction");
            Assert.Equal("BleModuleState.Control", s["GlobalModules.BleUtilitiesModule.ModuleState"].ValueAsString());
            var mark = s.Stand.Received.Count;
            s.Set("GlobalModules.BleUtilitiesModule.ModuleState", "BleModuleState.Sleep");
            s.Run("WriteBleModuleStateAction");
            s.SetAction("WriteBleAdvertisingDataAction.AdvertisingDataToWrite", "HelloAid");
            s.Run("WriteBleAdvertisingDataAction");
            s.Run("RequestNotificationAction");
            s.SetAction("RequestBleRebootAction.ShouldClearBonds", "Boolean.True");
            s.Run("RequestBleRebootAction");
            var sent = s.SentFrom(mark);
            // One id per action, in order: module state, advertising data, notification request,
            // reboot.
            Assert.Equal(new long[] { 0x800852, 0x803852, 0x802852, 0x804852 }, sent.Select(c => c.CommandId));
            // Sleep goes out as 1 in the first word of the block.
            Assert.Equal(Block(1), sent[0].Words);
            Assert.Equal(Block(0x6C6548, 0x416F6C, 0x6469), sent[1].Words); // "Hel", "loA", "id", low byte first
            // The notification request is a bare command with no words.
            Assert.Empty(sent[2].Words);
            // ShouldClearBonds true is sent as 1.
            Assert.Equal(Block(1), sent[3].Words);
        }

        [Fact]
        public void BleUtilitiesRefuseTheRebootStateAndAdvertisingDataOver15Bytes()
        {
            using var s = new Session("ezairo-1.txt");
            var mark = s.Stand.Received.Count;
            s.Set("GlobalModules.BleUtilitiesModule.ModuleState", "BleModuleState.Reboot");
            // The Reboot state is refused on write and sends nothing.
            Assert.Throws<InvalidOperationException>(() => s.Run("WriteBleModuleStateAction"));
            s.SetAction("WriteBleAdvertisingDataAction.AdvertisingDataToWrite", "ééééééé"); // 7 characters, 14 bytes
            s.Run("WriteBleAdvertisingDataAction");
            s.SetAction("WriteBleAdvertisingDataAction.AdvertisingDataToWrite", "éééééééé"); // 8 characters, 16 bytes
            Assert.Throws<InvalidOperationException>(() => s.Run("WriteBleAdvertisingDataAction"));
            Assert.Single(s.SentFrom(mark));
        }

        [Fact]
        public void CasLiveReadingsConvertInputLevelsAndSnrEstimate()
        {
            using var s = new Session("ezairo-1.txt");
            s.Run("ReadCalibrationAction");
            s.Stand.Send(0x815002, Enumerable.Repeat(0x0A0000L, 64).ToArray()); // 10 * 65536: +30.1 dB in every bin
            // 10 signal-and-noise fields of log2 4.0 (S7.10), 12 spare bits, 10 noise fields of log2 2.0
            s.Stand.Send(0x819002, Pack24(Enumerable.Repeat((18, 4096L), 10).Append((12, 0L)).Concat(Enumerable.Repeat((18, 2048L), 10))));
            // One level per bin of the 64 seeded words.
            var levels = s.Run("CasReadInstantaneousInputLevelsAction")["InstantaneousInputLevels_dB"].Split(',');
            Assert.Equal(64, levels.Length);
            Assert.Equal("68", levels[0]); // 30.1 + 104 (front input cal) - 66.22 (FFT gain)
            // 4096 is 4.0 in S7.10, so each signal-and-noise channel gives 2^4 = 16 and ten give
            // 160; 2048 gives 2^2 = 4 and ten give 40, the terms of this SNR.
            Assert.Equal(4.7712m, Math.Round(decimal.Parse(s.Run("CasReadSnrEstimateAction")["SnrEstimate_dB"]), 4)); // 10 log10((160 - 40) / 40)
            var raw = s.Run("CasReadSnrEstimateRawAction");
            // The raw action returns the packed fields without conversion.
            Assert.Equal(string.Join(",", Enumerable.Repeat("4096", 10)), raw["SignalAndNoiseChannelLog2Values"]);
            Assert.Equal(string.Join(",", Enumerable.Repeat("2048", 10)), raw["NoiseChannelLog2Values"]);
            // Program index 8 makes the run throw ArgumentException rather than
            // InvalidOperationException.
            s.SetAction("CasReadInstantaneousInputLevelsAction.ProgramIndexToGetInputModeDataFrom", "8");
            Assert.Throws<ArgumentException>(() => s.Run("CasReadInstantaneousInputLevelsAction"));
        }

        [Fact]
        public void CasAcclimatisationReadsTheStoredSettingsAndWritesThemBack()
        {
            using var s = new Session("ezairo-1.txt");
            s.Run("CasAcclimatisationReadAction");
            var module = "LoggingModules.CasAcclimatisationModule.";
            Assert.Equal("Boolean.True", s[module + "Enabled"].ValueAsString());
            Assert.Equal("2419790", s[module + "TotalDuration_s"].ValueAsString()); // step 2080 per 600 s
            Assert.Equal("1209895", s[module + "RemainingTime_s"].ValueAsString()); // level half of 2^23
            Assert.Equal("-2", s[module + "HighFrequencyChannelsInitialGainDelta_dB"].ValueAsString());
            // The mark is taken after the read, so only the write is checked.
            var mark = s.Stand.Received.Count;
            s.Set(module + "LowFrequencyChannelsInitialGainDelta_dB", "-6");
            s.Run("CasAcclimatisationWriteAction");
            var sent = s.SentFrom(mark).Single();
            Assert.Equal(0x800412, sent.CommandId);
            // The write is one command carrying the whole block: 0x820 is the step of 2080 and
            // 0x400000 the level of 2^22, and 2^23 / 2080 × 600 s is about the 2419790 s total
            // read above.
            Assert.Equal(Block(1, 0x820, 0x400000, 0, 5, 6, 53, 0xFE01B3, 0xFFAAF3, 0xFF55E6), sent.Words);
        }

        [Fact]
        public void DeviceConfigReadsTheStoredWordsAndWritesThemWithTheKey()
        {
            using var s = new Session("ezairo-1.txt");
            s.Run("DeviceConfigReadAction");
            // This key is the one later sent with the unlock command.
            Assert.Equal("1", s["DeviceConfigModule.CommsUnlockKey"].ValueAsString());
            Assert.Equal("1.10", s["DeviceConfigModule.FlatBatteryWarningThreshold_V"].ValueAsString()); // 145 of 1.94 V / 255
            Assert.Equal("124.000", s["DeviceConfigModule.FlatBatteryBeepLength_ms"].ValueAsString());
            var mark = s.Stand.Received.Count;
            s.Set("DeviceConfigModule.NumberOfFlatBatteryWarningBeeps", "5");
            s.Set("DeviceConfigModule.EzairoDioConfigurationMode", "EzairoDioConfiguration.Ezairo7110ModeTwo");
            s.Run("DeviceConfigWriteAction");
            var sent = s.SentFrom(mark);
            Assert.Equal(new long[] { 0x800120, 0x801120, 0x800040, 0x800030, 0x800140 }, sent.Select(c => c.CommandId)); // then lock, unlock, probe
            // Word 4 of the first block carries the beep count.
            Assert.Equal(5, sent[0].Words[4]);
            Assert.Equal(s.Stand.StoredWords(0x800130).Where((w, i) => i != 4), sent[0].Words.Where((w, i) => i != 4));
            Assert.Equal(Block(0, 0, 7, 9, 6, 8, 0xB8, 0xA4), sent[1].Words); // DIO pins, then rechargeable thresholds
            // The unlock, fourth in order, carries the key 1 read above.
            Assert.Equal(new long[] { 1 }, sent[3].Words);
            Assert.True(s.Stand.IsUnlocked);
        }

        [Fact]
        public void DisconnectCheckTakesTheValueFromTheStatusWordAndSendsItInTheCommandId()
        {
            using var s = new Session("ezairo-1.txt");
            var mark = s.Stand.Received.Count;
            Assert.Equal("0", s.Run("GetDisconnectCheckValueAction")["DisconnectCheckValue"]); // status 0x000080: bits 12-19 clear
            s.SetAction("SetDisconnectCheckValueAction.DisconnectCheckValue", "90");
            // 90 is 0x5A; shifted to bits 12-19 it is 0x05A000, and added to 0x800070 it gives the
            // 0x85A070 expected below.
            s.Run("SetDisconnectCheckValueAction");
            s.SetAction("SetDisconnectCheckValueAction.DisconnectCheckValue", "256");
            // 256 does not fit the eight bits 12-19, and the run throws before sending.
            Assert.Throws<InvalidOperationException>(() => s.Run("SetDisconnectCheckValueAction"));
            var sent = s.SentFrom(mark);
            Assert.Equal(new long[] { 0x800080, 0x85A070 }, sent.Select(c => c.CommandId));
            // The value travels in the id itself, so the set command carries no words.
            Assert.Empty(sent[1].Words);
        }

        [Fact]
        public void IssReadsTheGainReductionInThreeDecibelSteps()
        {
            using var s = new Session("ezairo-1.txt");
            s.Stand.Send(0x8101B2, new long[] { 4 });
            // Four steps of 3 dB read as 12 dB.
            Assert.Equal("12", s.Run("IssReadGainReductionAction")["GainReduction_dB"]);
        }

        [Fact]
        public void McadmReadsChannelWeightingsAndFreezesAndUnfreezesAdaption()
        {
            using var s = new Session("ezairo-1.txt");
            // 0x400000 is 2^22, half of 2^23, so the three seeded words read as 0.5, 0.25 and
            // 0.125, and the unseeded fourth as 0.
            s.Stand.Send(0x812822, new long[] { 0x400000, 0x200000, 0x100000 });
            Assert.Equal("0.500000,0.250000,0.125000,0", s.Run("McadmReadChannelDataAction")["PolarPatternWeighting"]);
            var mark = s.Stand.Received.Count;
            s.Run("McadmFreezeAdaptionAction");
            s.Run("McadmUnfreezeAdaptionAction");
            // Freeze and unfreeze send one command each, their ids differing only by 0x1000.
            Assert.Equal(new long[] { 0x810822, 0x811822 }, s.SentFrom(mark).Select(c => c.CommandId));
        }

        [Fact]
        public void MfiReadsTheStoredSettingsAndWritesTheSameWords()
        {
            using var s = new Session("ezairo-1.txt");
            // The stored settings are seeded under the read id 0x801422; the write is later
            // compared with them word for word.
            var stored = Block(1, 1, 0, 7, 300, 3, 2, 4, 0x0E, 6, 3);
            s.Stand.Send(0x801422, stored);
            // The version word 0x010203 reads as 1.2.3, high byte first.
            s.Stand.Send(0x841422, new long[] { 0x010203 });
            Assert.Equal("1.2.3", s.Run("MfiReadAction")["BluetoothPlatformFirmwareVersion"]);
            var module = "GlobalModules.MfiModule.";
            Assert.Equal("DeviceSide.Right", s[module + "DeviceSide"].ValueAsString());
            Assert.Equal("-2", s[module + "StreamingDefaultMicLevel_dB"].ValueAsString());
            Assert.Equal("-6.20", s[module + "StreamingInputMicMixAttenuation_dB"].ValueAsString());
            Assert.Equal("Boolean.True", s[module + "MicMixAttenuationEnabled"].ValueAsString());
            var mark = s.Stand.Received.Count;
            s.Set(module + "PairingVersionIdentifierPart2", "301");
            s.Run("MfiWriteAction");
            // Only word 4 changes, so the write resends the seeded words with the new pairing
            // part.
            stored[4] = 301;
            Assert.Equal(stored, s.SentFrom(mark).Single(c => c.CommandId == 0x800422).Words);
            // A phone call program index of 0 is refused on write.
            s.Set(module + "StreamingPhoneCallProgramIndex", "0");
            Assert.Throws<InvalidOperationException>(() => s.Run("MfiWriteAction"));
        }

        [Fact]
        public void MtsStimulatesWithToneIndicesLevelAndDurationThenStops()
        {
            using var s = new Session("ezairo-1.txt");
            s.Run("ReadCalibrationAction");
            s.SetAction("MtsStimulateAction.Duration_ms", "5");
            s.SetAction("MtsStimulateAction.Level_dB", "70");
            var mark = s.Stand.Received.Count;
            s.Run("MtsStimulateAction");
            s.Run("MtsStopAction");
            var sent = s.SentFrom(mark);
            // Five ids across the two actions; the two trailing 0x8002D2 blocks are all zeros. In
            // the stimulate words, 1000 × 1024 / 16000 = 64 and 5 ms at 16000 Hz is 80 samples,
            // plus 1024 giving 1104.
            Assert.Equal(new long[] { 0x8002D2, 0x800010, 0x800000, 0x8002D2, 0x8002D2 }, sent.Select(c => c.CommandId));
            // 1000, 500, 1500 Hz of 16000 as index 1024 f / fs; 70 dB at 114 dB output cal; 80 samples + 1024
            Assert.Equal(new long[] { 1, 64, 32, 96, 487315, 1104 }, sent[0].Words);
            Assert.Equal(new long[6], sent[3].Words);
            Assert.Equal(new long[6], sent[4].Words);
            s.SetAction("MtsStimulateAction.ThirdTone_Hz", "9000");
            // A 9000 Hz third tone is refused, and the count stays at the five commands above.
            Assert.Throws<InvalidOperationException>(() => s.Run("MtsStimulateAction"));
            Assert.Equal(5, s.SentFrom(mark).Count);
        }

        [Fact]
        public void NoiseQuietLoggingReadsTheCountsAndWritesThem()
        {
            using var s = new Session("ezairo-1.txt");
            // Seeded words 1, 12, 34; the write sends the same three with only the noise count
            // moved to 13.
            s.Stand.Send(0x801232, new long[] { 1, 12, 34 });
            s.Run("NoiseQuietLoggingReadAction");
            Assert.Equal("34", s["LoggingModules.NoiseQuietLoggingModule.QuietCount"].ValueAsString());
            var mark = s.Stand.Received.Count;
            s.Set("LoggingModules.NoiseQuietLoggingModule.NoiseCount", "13");
            s.Run("NoiseQuietLoggingWriteAction");
            Assert.Equal(Block(1, 13, 34), s.SentFrom(mark).Single(c => c.CommandId == 0x800232).Words);
        }

        [Fact]
        public void OmniDirectionalLoggingReadsTheCountsAndWritesThem()
        {
            using var s = new Session("ezairo-1.txt");
            // Seeded words 1, 500, 20; the write sends 1, 500, 21, changing only the directional
            // count.
            s.Stand.Send(0x801242, new long[] { 1, 500, 20 });
            s.Run("OmniDirectionalLoggingReadAction");
            Assert.Equal("500", s["LoggingModules.OmniDirectionalLoggingModule.OmniCount"].ValueAsString());
            var mark = s.Stand.Received.Count;
            s.Set("LoggingModules.OmniDirectionalLoggingModule.DirectionalCount", "21");
            s.Run("OmniDirectionalLoggingWriteAction");
            Assert.Equal(Block(1, 500, 21), s.SentFrom(mark).Single(c => c.CommandId == 0x800242).Words);
        }

        [Fact]
        public void PowerInReadsSettingsAndLivePowersAndWritesTheSettings()
        {
            using var s = new Session("ezairo-1.txt");
            var config = Block(1, 0x1733D4); // alpha of a 20 ms time constant at 64 bins / 16000 Hz
            var widths = Enumerable.Repeat(4L, 16).ToArray();
            s.Stand.Send(0x8204A2, config);
            s.Stand.Send(0x8214A2, widths);
            s.Stand.Send(0x8224A2, Enumerable.Repeat(0x0A0000L, 16).ToArray()); // log2 power 10.0 in every channel
            s.Run("PowerInReadAction");
            // A frame is 4 ms (64 bins / 16000 Hz), and 1 - e^(-4/20) of 2^23 - 1 is about
            // 0x1733D4, which reads back as 20 ms.
            Assert.Equal("20", s["GlobalModules.PowerInModule.LeakyIntegratorTimeConstant_ms"].ValueAsString());
            // Sixteen widths of 4, so channel 15 starts at 15 × 4 = 60.
            Assert.Equal("60", s["GlobalModules.PowerInModule.Channels.15.StartBin"].ValueAsString());
            // 0x0A0000 is 655360, returned raw.
            Assert.Equal(string.Join(",", Enumerable.Repeat("655360", 16)), s.Run("PowerInReadChannelValuesRawAction")["ChannelLog2PowerValues"]);
            s.Run("ReadCalibrationAction");
            Assert.Equal(75.66m, Math.Round(decimal.Parse(s.Run("PowerInReadTotalPowerAction")["TotalPower_dB"]), 2));
            var mark = s.Stand.Received.Count;
            s.Set("GlobalModules.PowerInModule.LeakyIntegratorTimeConstant_ms", "10");
            s.Set("GlobalModules.PowerInModule.Channels.15.StartBin", "62");
            s.Run("PowerInWriteAction");
            var sent = s.SentFrom(mark);
            Assert.Equal(new long[] { 0x8004A2, 0x8014A2 }, sent.Select(c => c.CommandId));
            Assert.Equal(Block(1, 0x2A32F4), sent[0].Words); // 1 - e^(-4 ms / 10 ms) of 2^23 - 1
            // Moving channel 15's start from 60 to 62 makes channel 14 six bins wide and leaves
            // channel 15 two of the 64.
            Assert.Equal(widths.Take(14).Concat(new long[] { 6, 2 }), sent[1].Words);
        }

        [Fact]
        public void PowerInDisabledSendsAndReadsOnlyTheConfig()
        {
            using var s = new Session("ezairo-1.txt");
            s.Stand.Send(0x8214A2, Enumerable.Repeat(4L, 16).ToArray());
            var mark = s.Stand.Received.Count;
            s.Run("PowerInReadAction");
            s.Run("PowerInWriteAction");
            // The module reads as disabled here, so both actions touch only their config id.
            Assert.Equal(new long[] { 0x8204A2, 0x8004A2 }, s.SentFrom(mark).Select(c => c.CommandId));
            // The widths seeded at 0x8214A2 are never read, so channel 1 still starts at bin 1
            // rather than 4.
            Assert.Equal("1", s["GlobalModules.PowerInModule.Channels.1.StartBin"].ValueAsString());
        }

        /// <summary>
        /// Each row sets one value its write refuses, e.g. 16777216 is 2^24, one past the largest
        /// 24-bit count, and -1 is below zero.
        /// </summary>
        [Theory]
        [InlineData("LoggingModules.CasAcclimatisationModule.RemainingTime_s", "2419201", "CasAcclimatisationWriteAction")]
        [InlineData("DeviceConfigModule.DigitalVolumeControlStepSize_dB", "9", "DeviceConfigWriteAction")]
        [InlineData("LoggingModules.NoiseQuietLoggingModule.QuietCount", "-1", "NoiseQuietLoggingWriteAction")]
        [InlineData("LoggingModules.OmniDirectionalLoggingModule.OmniCount", "16777216", "OmniDirectionalLoggingWriteAction")]
        [InlineData("GlobalModules.PowerInModule.Channels.2.StartBin", "1", "PowerInWriteAction")]
        [InlineData("GlobalModules.PowerInModule.LeakyIntegratorTimeConstant_ms", "0", "PowerInWriteAction")]
        public void WritesRefuseOutOfRangeSettingsBeforeSendingAnything(string property, string value, string action)
        {
            using var s = new Session("ezairo-1.txt");
            s.Set(property, value);
            var mark = s.Stand.Received.Count;
            Assert.Throws<InvalidOperationException>(() => s.Run(action));
            Assert.Empty(s.SentFrom(mark));
        }

        [Fact]
        public void OtherModuleVariantsUseTheirOwnCommandsAndBatteryScale()
        {
            using var s = new Session("ezairo-5.txt"); // CAS Amplifier3 (0x803), CAS acclimatisation 0x804
            s.Run("ReadCalibrationAction");
            var mark = s.Stand.Received.Count;
            s.Run("CasReadInstantaneousInputLevelsAction");
            s.Run("CasReadSnrEstimateAction");
            s.Run("CasAcclimatisationWriteAction");
            // These ids stand where ezairo-1 uses 0x815002, 0x819002 and 0x800412 for the same
            // actions.
            Assert.Equal(new long[] { 0x815832, 0x819832, 0x800842 }, s.SentFrom(mark).Select(c => c.CommandId));

            using var dio = new Session("ezairo-2.txt"); // 5900: 2.0 V full scale
            dio.Run("DeviceConfigReadAction");
            Assert.Equal("1.10", dio["DeviceConfigModule.FlatBatteryWarningThreshold_V"].ValueAsString());
            dio.Set("DeviceConfigModule.FlatBatteryWarningThreshold_V", "1.2");
            mark = dio.Stand.Received.Count;
            dio.Run("DeviceConfigWriteAction");
            // 1.2 / 2.0 × 255 is exactly 153, sent in word 5.
            Assert.Equal(153, dio.SentFrom(mark)[0].Words[5]); // 1.2 / 2.0 * 255
        }

        /// <summary>Words zero-padded to a 16-word block.</summary>
        private static long[] Block(params long[] words) => words.Concat(new long[16]).Take(16).ToArray();

        /// <summary>(width, value) fields as one bit stream from bit 0 of the first 24-bit word, 16 words.</summary>
        private static long[] Pack24(IEnumerable<(int Width, long Value)> fields)
        {
            // Sixteen words of 24 bits hold 384 bits; the CAS test packs 372 of them.
            var words = new long[16];
            var position = 0;
            foreach (var (width, value) in fields)
            {
                // position runs on across fields, so a field may straddle words: the second 18-bit
                // field starts at bit 18 and fills bits 18-23 of word 0 and bits 0-11 of word 1.
                for (var bit = 0; bit < width; bit++, position++)
                {
                    // Bits of value above width are never copied, and each copied bit lands at bit
                    // position % 24 of word position / 24.
                    words[position / 24] |= ((value >> bit) & 1) << (position % 24);
                }
            }
            return words;
        }
    }
}
