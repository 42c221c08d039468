/*
 * Reads the device configuration block from a connected Ezairo device and decodes it into the
 * device's DeviceConfigModule property items. DoAction builds a reader/writer on the connection
 * agent and the DirectToEEPROM command history, reads the words and hands them to
 * SetIntoProperties. SetIntoProperties picks each setting out by its fixed position in the list,
 * scales or maps it, and writes it into the module. Battery thresholds go through the abstract
 * ConvertDspWordToBatteryVoltage, so each subclass supplies its own full-scale voltage.
 * NumFftBins, fixed at construction, sets the divisor for beep lengths, and the action's only
 * output is the changed properties.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DeviceConfig;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.DeviceConfig
{
    internal abstract class EzairoDeviceConfigReadAction : EulearAction
    {
        /// <summary>
        /// Set once by the constructor; SetIntoProperties divides 64 by it, so it must be nonzero
        /// or the decimal division throws DivideByZeroException.
        /// </summary>
        public int NumFftBins { get; private set; }

        protected EzairoDeviceConfigReadAction(int numFftBins)
        {
            NumFftBins = numFftBins;
        }

        /// <summary>
        /// Reads and decodes in one pass, then returns EmptyActionResult, so callers see the
        /// outcome only through the updated properties of DeviceToActOn.
        /// </summary>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The decoded values are written into the child items of this module item.
            var deviceConfigModule = eulearActionParams.DeviceToActOn.Properties[DeviceConfigPropertyItemIds.DeviceConfigModule];

            // Reads go through the connection agent and are tied to the DirectToEEPROM command
            // history; the two addresses are passed on as given.
            var readerWriter = new EzairoReaderWriter16WordBlocksExtraDataStartBit12(
                eulearActionParams.ConnectionAgent,
                eulearActionParams.CommandHistories[CommandHistoryIds.DirectToEEPROM],
                8388912, // 0x800130
                8388896  // 0x800120
            );

            // SetIntoProperties indexes up to position 23, so this read must yield at least 24
            // words, or the list indexer throws ArgumentOutOfRangeException.
            var readWords = readerWriter.Read(0, 2);

            SetIntoProperties(deviceConfigModule, readWords);

            return EmptyActionResult;
        }

        /// <summary>
        /// Builds the definition from the action id alone; no parameter items are added here.
        /// </summary>
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(DeviceConfigReadActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Decodes by fixed position, so inserting or reordering one word in the layout shifts
        /// every later field.
        /// </summary>
        private void SetIntoProperties(
            PropertyItem deviceConfigModule,
            IEnumerable<long> readWords
        )
        {
            // Materialises the sequence once, so the many positional reads below do not enumerate
            // it again.
            var readWordsList = readWords.ToList();

            // check order of properties against ezairo_dev_conf_dw_order in ezairo_device_configuration_definition.c
            var programBeepLengthDspWord = readWordsList[0]; // var: dev_conf_beep_length_50ms_dw
            // Word 1 packs three flags, and each mask leaves either 0 or the bit's own value (1, 2
            // or 4). Only a nonzero test is applied later, so a word of 5 gives single-beep-only
            // and audio-disabled but not beeps-enabled.
            var switchModeSingleBeepOnlyDspWord = readWordsList[1] & 1; // var: dev_conf_beep_switchmode_beep_flag_dw; bit: pgm_single_beep_only_bit, 0x00000001
            var switchModeBeepsEnabledDspWord = readWordsList[1] & 2; // var: dev_conf_beep_switchmode_beep_flag_dw; bit: pgm_beeps_enable_bit , 0x00000002
            var switchModeAudioDisabledDspWord = readWordsList[1] & 4; // var: dev_conf_beep_switchmode_beep_flag_dw; bit: disable_audio_bit, 0x00000004
            var switchModeDspWord = readWordsList[2]; // var: dev_conf_beep_switchmode_tone_dw
            var flatBatteryBeepLengthDspWord = readWordsList[3]; // var: dev_conf_flatbat_beep_length_50ms_dw
            var numberOfFlatBatteryWarningBeepsDspWord = readWordsList[4]; // var: dev_conf_no_of_flatbat_warning_dw
            var flatBatteryWarningThresholdDspWord = readWordsList[5]; // var: dev_conf_flatbat_trigger_level_dw
            var timeBelowFlatBatteryThresholdBeforeLowBattWarningDspWord = readWordsList[6]; // var: dev_conf_flatbat_time_threshold_dw
            var flatBatteryShutdownThresholdDspWord = readWordsList[7]; // var: dev_conf_flatbat_shtdwn_trigger_level_dw
            // Scaled by 100 below and stored as milliseconds, so a word of 3 becomes 300 ms.
            var batteryCheckIntervalDspWord = readWordsList[8]; // var: dev_conf_flatbat_shtdwn_time_dw

            // 9: dev_conf_volume_initial_db_digtl_vol_ctrl_reg_dw
            // 10: dev_conf_flatbat_shtdn_beep_length_50ms_dw
            var numberOfFlatBatteryShutdownBeepsDspWord = readWordsList[10]; // var: dev_conf_no_of_flatbat_shtdn_beep_dw
            var powerDownUnlockCodeDspWord = readWordsList[11]; // var: dev_conf_unlockcode_dw
            var volumeBeepDisabledDspWord = readWordsList[12]; // var: dev_conf_volume_beep_disable_dw
            var volumeControlModeDspWord = readWordsList[13]; // var: dev_conf_volume_control_mode_dw
            var stepSizeDspWord = readWordsList[14]; // var: dev_conf_volume_step_digtl_vol_ctrl_reg_dw
            var dioConfigDspWord = readWordsList[15]; // var: dev_conf_diocfg_flag_dw
            var preserveVolumeFlagDspWord = readWordsList[16]; // var: dev_conf_diocfg_preservevol_flag_dw
            var singleButtonModeDspWord = readWordsList[17]; // var: dev_conf_single_button_press_mode_dw
            var diosModeDspWordProgramSwitch = readWordsList[18]; // var: dev_conf_pgm_sw_w00val_dw
            var diosModeDspWordTelecoilSwitch = readWordsList[19]; // var: dev_conf_tl_sw_w00val_dw
            var diosModeDspWordRockerSwitchUp = readWordsList[20]; // var: dev_conf_rocker_sw_up_w00val_dw
            var diosModeDspWordRockerSwitchDown = readWordsList[21]; // var: dev_conf_rocker_sw_dn_w00val_dw
            var rechBatteryWarnThreshDspWord = readWordsList[22]; // var: dev_conf_rechargbat_trigger_level_dw
            var rechBatteryShutdownThreshDspWord = readWordsList[23]; // var: dev_conf_rechargbat_shtdwn_trigger_level_dw

            // FftBinDurationMs: fft_size as defined in inc/f_audio_signal_path_device_configuration_definition.h
            var fftBinDurationMs = 64.0m / NumFftBins * 250;

            // convert from number of FFT bins
            var programBeepLengthSeconds = programBeepLengthDspWord / fftBinDurationMs;
            var singleBeepOnly = switchModeSingleBeepOnlyDspWord != 0;
            var soundUpdatesEnabled = switchModeBeepsEnabledDspWord != 0;
            var audioDisabled = switchModeAudioDisabledDspWord != 0;

            // single count start from 1
            var switchModeChoiceIndex = (int)(switchModeDspWord - 1);
            // The switch-mode word counts from 1, so a word of 1 selects AllChoices[0] and a word
            // of 3 selects AllChoices[2].
            var switchModeChoice = DeviceConfigSwitchModeChoice.AllChoices[switchModeChoiceIndex];
            // Uses the same scaling as the program beep length. With NumFftBins 32 the divisor is
            // 64 / 32 * 250 = 500, so a word of 10 becomes 0.02 and is stored as 20 ms after the *
            // 1000 below.
            var flatBatteryBeepLengthSeconds = flatBatteryBeepLengthDspWord / fftBinDurationMs;
            var numberOfFlatBatteryWarningBeeps = numberOfFlatBatteryWarningBeepsDspWord;

            // convert from multiples of 64
            var flatBatteryWarningThreshold = ConvertDspWordToBatteryVoltage(flatBatteryWarningThresholdDspWord);
            // The word is in units of 64 ms, so 5 becomes 320 ms.
            var timeBelowThresholdBeforeFlatBatteryWarningMs =
                timeBelowFlatBatteryThresholdBeforeLowBattWarningDspWord * 64;
            // Both flat-battery thresholds use the subclass scaling. On the 5900 a word of 191
            // gives 191 * 2.0 / 255 = 1.498, rounded to 1.50 V; on the 7100 the same word gives
            // 1.45 V.
            var flatBatteryShutdownThreshold =
                ConvertDspWordToBatteryVoltage(flatBatteryShutdownThresholdDspWord);

            // multiple of 100
            var batteryCheckInterval = batteryCheckIntervalDspWord * 100;

            var numberOfFlatBatteryShutdownBeeps = numberOfFlatBatteryShutdownBeepsDspWord;
            var powerDownUnlockCode = powerDownUnlockCodeDspWord;
            // The stored word is a disable flag, so it is inverted: 0 means volume beeps are on,
            // and any nonzero value means they are off.
            var volumeBeepEnabled = volumeBeepDisabledDspWord == 0;

            // zero count start from 0
            var volumeControlModeChoiceIndex = (int)volumeControlModeDspWord;
            // Counts from 0, unlike the switch mode, so a word of 0 selects the first choice.
            var volumeControlModeChoice =
                DeviceConfigVolumeControlModeChoice.AllChoices[volumeControlModeChoiceIndex];

            // step size is UQ16.16 format: http://www.ti.com/lit/an/slaa010/slaa010.pdf
            var stepSizeInDb =
                CommonMath.StandardRound(stepSizeDspWord / 65536.0m * 6.02m, 0);
            // Both flags treat any nonzero word as enabled, not just 1.
            var preserveVolumeEnabled = dioConfigDspWord != 0;
            var preserveProgramEnabled = preserveVolumeFlagDspWord != 0;

            // zero count start from 0
            var singleButtonModeChoiceIndex = (int)singleButtonModeDspWord;
            // Counts from 0, so the word indexes AllChoices directly.
            var singleButtonModeChoice =
                DeviceConfigSingleButtonModeChoice.AllChoices[singleButtonModeChoiceIndex];

            // set to properties
            deviceConfigModule[DeviceConfigPropertyItemIds.ProgramBeepLength_ms]
                .SetDecimal(programBeepLengthSeconds * 1000);
            deviceConfigModule[DeviceConfigPropertyItemIds.ProgramSingleBeepOnly]
                .SetBool(singleBeepOnly);
            deviceConfigModule[DeviceConfigPropertyItemIds.ProgramBeepsEnabled]
                .SetBool(soundUpdatesEnabled);
            deviceConfigModule[DeviceConfigPropertyItemIds.DisableAudioDuringProgramBeeps]
                .SetBool(audioDisabled);
            deviceConfigModule[DeviceConfigPropertyItemIds.SwitchMode]
                .SetByChoice(switchModeChoice);
            deviceConfigModule[DeviceConfigPropertyItemIds.FlatBatteryBeepLength_ms]
                .SetDecimal(flatBatteryBeepLengthSeconds * 1000);
            // Counts and the unlock key are stored as read, converted from long to decimal with no
            // scaling.
            deviceConfigModule[DeviceConfigPropertyItemIds.NumberOfFlatBatteryWarningBeeps]
                .SetDecimal(numberOfFlatBatteryWarningBeeps);
            deviceConfigModule[DeviceConfigPropertyItemIds.FlatBatteryWarningThreshold_V]
                .SetDecimal(flatBatteryWarningThreshold);
            deviceConfigModule[DeviceConfigPropertyItemIds.TimeBelowThresholdBeforeFlatBatteryWarning_ms]
                .SetDecimal(timeBelowThresholdBeforeFlatBatteryWarningMs);
            deviceConfigModule[DeviceConfigPropertyItemIds.FlatBatteryShutdownThreshold_V]
                .SetDecimal(flatBatteryShutdownThreshold);
            deviceConfigModule[DeviceConfigPropertyItemIds.BatteryCheckInterval_ms]
                .SetDecimal(batteryCheckInterval);
            deviceConfigModule[DeviceConfigPropertyItemIds.NumberOfFlatBatteryShutdownBeeps]
                .SetDecimal(numberOfFlatBatteryShutdownBeeps);
            deviceConfigModule[DeviceConfigPropertyItemIds.CommsUnlockKey]
                .SetDecimal(powerDownUnlockCode);
            deviceConfigModule[DeviceConfigPropertyItemIds.VolumeBeepsEnabled]
                .SetBool(volumeBeepEnabled);
            deviceConfigModule[DeviceConfigPropertyItemIds.VolumeControlMode]
                .SetByChoice(volumeControlModeChoice);
            // The rounding is to whole dB: a word of 65536 gives 6.02, stored as 6, and 32768
            // gives 3.01, stored as 3.
            deviceConfigModule[DeviceConfigPropertyItemIds.DigitalVolumeControlStepSize_dB]
                .SetDecimal(stepSizeInDb);
            deviceConfigModule[DeviceConfigPropertyItemIds.PreserveVolumeEnabled]
                .SetBool(preserveVolumeEnabled);
            deviceConfigModule[DeviceConfigPropertyItemIds.PreserveProgramEnabled]
                .SetBool(preserveProgramEnabled);
            deviceConfigModule[DeviceConfigPropertyItemIds.SingleButtonMode]
                .SetByChoice(singleButtonModeChoice);

            // The four per-switch words are classified together by GetDioConfiguration rather than
            // stored one by one.
            deviceConfigModule[DeviceConfigPropertyItemIds.EzairoDioConfigurationMode]
                .IfNotNullDo(i =>
                    i.SetByChoice(GetDioConfiguration(
                        diosModeDspWordProgramSwitch,
                        diosModeDspWordTelecoilSwitch,
                        diosModeDspWordRockerSwitchUp,
                        diosModeDspWordRockerSwitchDown
                    )));

            // The rechargeable thresholds share the subclass voltage scaling with the flat-battery
            // ones, but are written with SafeSetDecimal instead of SetDecimal.
            deviceConfigModule[DeviceConfigPropertyItemIds.RechargeableBatteryWarningThreshold_V]
                .SafeSetDecimal(ConvertDspWordToBatteryVoltage(rechBatteryWarnThreshDspWord));
            deviceConfigModule[DeviceConfigPropertyItemIds.RechargeableBatteryShutdownThreshold_V]
                .SafeSetDecimal(ConvertDspWordToBatteryVoltage(rechBatteryShutdownThreshDspWord));
        }

        /// <summary>
        /// Compares the four switch words exactly against three known patterns and returns the
        /// matching choice. All zeros give Undefined. Anything else gives Inconsistent, even a
        /// pattern with one word different, such as 0x15, 0x17, 0x1A, 0x18.
        /// </summary>
        private EzairoDioConfigurationChoice GetDioConfiguration(
            long programSwitchWord,
            long telecoilSwitchWord,
            long rockerSwitchUpWord,
            long rockerSwitchDownWord)
        {
            if (programSwitchWord == 0x15 &&
                telecoilSwitchWord == 0x17 &&
                rockerSwitchUpWord == 0x1A &&
                rockerSwitchDownWord == 0x19)
            {
                return EzairoDioConfigurationChoice.Ezairo7110ModeOne;
            }
            if (programSwitchWord == 0x7 &&
                telecoilSwitchWord == 0x9 &&
                rockerSwitchUpWord == 0x6 &&
                rockerSwitchDownWord == 0x8
                )
            {
                return EzairoDioConfigurationChoice.Ezairo7110ModeTwo;
            }
            if (programSwitchWord == 0x19 &&
                telecoilSwitchWord == 0x1A &&
                rockerSwitchUpWord == 0x17 &&
                rockerSwitchDownWord == 0x18
                )
            {
                return EzairoDioConfigurationChoice.Ezairo7150ModeOne;
            }
            if (programSwitchWord == 0x0 &&
                telecoilSwitchWord == 0x0 &&
                rockerSwitchUpWord == 0x0 &&
                rockerSwitchDownWord == 0x0
                )
            {
                return EzairoDioConfigurationChoice.Undefined;
            }

            return EzairoDioConfigurationChoice.Inconsistent;
        }

        /// <summary>
        /// Turns a raw threshold word into volts. The 5900 and 7100 read subclasses map 255 to
        /// their full-scale voltage (2.0 V or 1.94 V) and round to two decimals.
        /// </summary>
        protected abstract decimal ConvertDspWordToBatteryVoltage(long dspWord);
    }
}
