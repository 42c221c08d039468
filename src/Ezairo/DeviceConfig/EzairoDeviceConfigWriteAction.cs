/*
 * Writes the device configuration module to the hearing aid's EEPROM and then re-applies the comms
 * unlock key. DoAction reads the module and has GetSubmitData validate every value and pack it
 * into an ordered list of words. It writes that list from offset 0 through a 16-word-block writer
 * on the direct-to-EEPROM command history, then sends a comms lock followed by an unlock with the
 * new key. Subclasses supply the battery-voltage encoding and the upper voltage limit for the
 * rechargeable thresholds.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DeviceConfig;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceConfigPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DeviceConfig.DeviceConfigPropertyItemIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.DeviceConfig
{
    abstract class EzairoDeviceConfigWriteAction : EulearAction
    {
        protected EzairoDeviceConfigWriteAction(int numFftBins)
        {
            this.NumFftBins = numFftBins;
        }

        /// <summary>
        /// Sets the scale of the two beep-length words through the clock factor in GetSubmitData.
        /// </summary>
        public int NumFftBins { get; private set; }

        /// <summary>
        /// Used for all four battery threshold words: the flat-battery warning and shutdown
        /// thresholds and, when present, the two rechargeable ones.
        /// </summary>
        protected abstract long ConvertBatteryVoltageToDspWord(decimal batteryVoltage);

        /// <summary>
        /// Upper bound checked only for the rechargeable thresholds; the flat-battery thresholds
        /// are checked just for being non-negative.
        /// </summary>
        protected abstract decimal MaximumAllowableBatteryVoltage { get; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var deviceConfigModule = eulearActionParams.DeviceToActOn.Properties[DeviceConfigPropertyItemIds.DeviceConfigModule];

            // Validation and packing finish before anything is written, so an out-of-range value
            // throws without touching the device.
            IEnumerable<long> submitData = GetSubmitData(deviceConfigModule);

            var ordinaryWriter = new EzairoReaderWriter16WordBlocksExtraDataStartBit12(
                eulearActionParams.ConnectionAgent,
                eulearActionParams.CommandHistories[CommandHistoryIds.DirectToEEPROM],
                0x800130,
                0x800120);

            // The key is written with the rest of the data first and re-applied afterwards, so the
            // unlock below uses the value just written.
            ordinaryWriter.Write(0, submitData);

            // Read again from the module rather than taken from the packed data; GetSubmitData has
            // already checked it lies in 0..16777215, so the int cast cannot overflow.
            int commsUnlockKey = (int)deviceConfigModule[DeviceConfigPropertyItemIds.CommsUnlockKey].GetDecimal();
            ApplyNewCommsUnlockKeyImmediately(eulearActionParams, commsUnlockKey );

            // Produces no properties; the only effect is on the device.
            return EulearAction.EmptyActionResult;

        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(DeviceConfigWriteActionIds.Action);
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
        /// Reads every property up front, validates, then builds words in a fixed positional order:
        /// 18 core words, then 0 or 4 DIO words, then up to two rechargeable threshold words. The
        /// list is therefore 18 to 24 words long, and a later word moves forward when an optional
        /// one before it is absent.
        /// </summary>
        private IEnumerable<long> GetSubmitData(PropertyItem deviceConfigModule)
        {
            decimal programBeepLengthMilliseconds = deviceConfigModule[DeviceConfigPropertyItemIds.ProgramBeepLength_ms].GetDecimal();
            bool singleBeepOnlyEnabled = deviceConfigModule[DeviceConfigPropertyItemIds.ProgramSingleBeepOnly].AsBool();
            bool beepsForProgramChangesEnabled = deviceConfigModule[DeviceConfigPropertyItemIds.ProgramBeepsEnabled].AsBool();
            bool disableInputDuringBeepsEnabled = deviceConfigModule[DeviceConfigPropertyItemIds.DisableAudioDuringProgramBeeps].AsBool();
            DeviceConfigSwitchModeChoice deviceConfigSwitchModeChoice = (DeviceConfigSwitchModeChoice)deviceConfigModule[DeviceConfigPropertyItemIds.SwitchMode].AsChoice().Value;

            decimal flatBatteryBeepLengthMilliseconds = deviceConfigModule[DeviceConfigPropertyItemIds.FlatBatteryBeepLength_ms].GetDecimal();
            decimal numberOfFlatBatteryWarningBeeps = deviceConfigModule[DeviceConfigPropertyItemIds.NumberOfFlatBatteryWarningBeeps].GetDecimal();
            decimal flatBatteryWarningThresholdVoltage = deviceConfigModule[DeviceConfigPropertyItemIds.FlatBatteryWarningThreshold_V].GetDecimal();
            decimal timeBelowThresholdBeforeFlatBatteryWarning = deviceConfigModule[DeviceConfigPropertyItemIds.TimeBelowThresholdBeforeFlatBatteryWarning_ms].GetDecimal();
            decimal flatBatteryShutdownThresholdVoltage = deviceConfigModule[DeviceConfigPropertyItemIds.FlatBatteryShutdownThreshold_V].GetDecimal();
            decimal batteryCheckInterval = deviceConfigModule[DeviceConfigPropertyItemIds.BatteryCheckInterval_ms].GetDecimal();
            decimal numberOfFlatBatteryShutdownBeeps = deviceConfigModule[DeviceConfigPropertyItemIds.NumberOfFlatBatteryShutdownBeeps].GetDecimal();
            decimal commsUnlockKey = deviceConfigModule[DeviceConfigPropertyItemIds.CommsUnlockKey].GetDecimal();
            bool volumeBeepsEnabled = deviceConfigModule[DeviceConfigPropertyItemIds.VolumeBeepsEnabled].AsBool();
            DeviceConfigVolumeControlModeChoice deviceConfigVolumeControlModeChoice = (DeviceConfigVolumeControlModeChoice)deviceConfigModule[DeviceConfigPropertyItemIds.VolumeControlMode].AsChoice().Value;
            decimal digitalVolumeControlStep = deviceConfigModule[DeviceConfigPropertyItemIds.DigitalVolumeControlStepSize_dB].GetDecimal();
            bool preserveDigitalVolumeEnabled = deviceConfigModule[DeviceConfigPropertyItemIds.PreserveVolumeEnabled].AsBool();
            bool preserveActiveProgramInMemoryEnabled = deviceConfigModule[DeviceConfigPropertyItemIds.PreserveProgramEnabled].AsBool();
            DeviceConfigSingleButtonModeChoice deviceConfigSingleButtonModeChoice = (DeviceConfigSingleButtonModeChoice)deviceConfigModule[DeviceConfigPropertyItemIds.SingleButtonMode].AsChoice().Value;

            // Both are optional; a null value means the matching word is left out of the data
            // entirely.
            decimal? rechargeableBatteryWarningThresholdVoltage = deviceConfigModule[DeviceConfigPropertyItemIds.RechargeableBatteryWarningThreshold_V].GetOptionalDecimal();
            decimal? rechargeableBatteryShutdownThresholdVoltage = deviceConfigModule[DeviceConfigPropertyItemIds.RechargeableBatteryShutdownThreshold_V].GetOptionalDecimal();

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("DeviceConfig DigitalVolumeStepSize", "dB", digitalVolumeControlStep, 1.0M, 6.0M);
            // 16777215 is the largest value that fits in 24 bits.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("DeviceConfig CommsUnlockKey", string.Empty, commsUnlockKey, 0.0M, 16777215.0M);

            // Counts, durations and flat-battery thresholds are only bounded below here; large
            // values pass these checks.
            ThrowIfLessThanZero("DeviceConfig ProgramBeepLength_ms", programBeepLengthMilliseconds);
            ThrowIfLessThanZero("DeviceConfig FlatBatteryBeepLength_ms", flatBatteryBeepLengthMilliseconds);
            ThrowIfLessThanZero("DeviceConfig BatteryCheckInterval", batteryCheckInterval);
            // Beep counts are later cast to int, which truncates any fraction.
            ThrowIfLessThanZero("DeviceConfig NumberOfFlatBatteryWarningBeeps", numberOfFlatBatteryWarningBeeps);
            ThrowIfLessThanZero("DeviceConfig NumberOfFlatBatteryShutdownBeeps", numberOfFlatBatteryShutdownBeeps);
            ThrowIfLessThanZero("DeviceConfig FlatBatteryWarningThreshold_V", flatBatteryWarningThresholdVoltage);
            ThrowIfLessThanZero("DeviceConfig FlatBatteryShutdownThreshold_V", flatBatteryShutdownThresholdVoltage);
            ThrowIfLessThanZero("DeviceConfig TimeBelowThresholdBeforeFlatBatteryWarning_ms", timeBelowThresholdBeforeFlatBatteryWarning);

            const decimal underlyingClockFrequency = 64.0M;
            // With 128 bins this factor is 64 / 128 * 250 = 125, so a 200 ms beep becomes 0.2 *
            // 125 = 25 units; the factor shrinks as the bin count grows.
            decimal clockCyclesPerMillisecondProgramBeep = underlyingClockFrequency / (decimal)this.NumFftBins * 250M;
            decimal clockCyclesPerMillisecondFlatWarningBeep = clockCyclesPerMillisecondProgramBeep;

            // Flag bits are single beep 0x01, program-change beeps 0x02 and muting during beeps
            // 0x04, so the first two give 0x03. Switch mode is sent one-based; volume and
            // single-button modes are sent as zero-based indexes. Time below threshold is in 64 ms
            // units held to 0..64, so 1000 ms gives 15.625, rounded to 16. The shutdown word is
            // (2n+1) beep lengths in 100 ms units plus one, so 3 beeps of 100 ms give 8. Volume
            // beeps are inverted, so enabled sends 0. A 3 dB step gives ceil(65536 * 3 / 6.02) =
            // 32660.
            var submitData = new List<long>
            {
                 (long)CommonMath.StandardRound((programBeepLengthMilliseconds/1000M)*clockCyclesPerMillisecondProgramBeep,0),

                 (singleBeepOnlyEnabled ? 0x01:0x00) | (beepsForProgramChangesEnabled ? 0x02:0x00) | (disableInputDuringBeepsEnabled ? 0x04:0x00),
                 deviceConfigSwitchModeChoice.Index + 1,

                 (long)CommonMath.StandardRound((flatBatteryBeepLengthMilliseconds/1000M)*clockCyclesPerMillisecondFlatWarningBeep,0),

                 (int)numberOfFlatBatteryWarningBeeps,
                 ConvertBatteryVoltageToDspWord(flatBatteryWarningThresholdVoltage),
                 ((long)CommonMath.ClipToLimits(CommonMath.StandardRound(timeBelowThresholdBeforeFlatBatteryWarning/64M,0), 0, 64)),
                 ConvertBatteryVoltageToDspWord(flatBatteryShutdownThresholdVoltage),

                 ((long)CommonMath.StandardRound(batteryCheckInterval/100M,0)),
                 ((long)CommonMath.StandardRound(((2M*numberOfFlatBatteryShutdownBeeps+1M)*flatBatteryBeepLengthMilliseconds/100M),0))+1,
                 (int)numberOfFlatBatteryShutdownBeeps,

                 (int)commsUnlockKey,
                 (volumeBeepsEnabled ? 0 : 1),
                 deviceConfigVolumeControlModeChoice.Index,
                 (long)Math.Ceiling(65536.0*(double)digitalVolumeControlStep/6.02),
                 (preserveDigitalVolumeEnabled ? 1 : 0),
                 (preserveActiveProgramInMemoryEnabled ? 1 : 0),
                 deviceConfigSingleButtonModeChoice.Index   
            };

            // Adds nothing when the DIO mode property is null; otherwise it adds exactly four
            // words or throws.
            submitData.AddRange(GetDioConfigurationData(deviceConfigModule));

            if(rechargeableBatteryWarningThresholdVoltage.HasValue)
            {
                // Each rechargeable threshold must lie between 0 V and the subclass maximum before
                // it is encoded.
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("DeviceConfig RechargeableBatteryWarningThreshold_V", "V", rechargeableBatteryWarningThresholdVoltage.Value, 0.0M, this.MaximumAllowableBatteryVoltage);
                submitData.Add(this.ConvertBatteryVoltageToDspWord(rechargeableBatteryWarningThresholdVoltage.Value));
            }

            if(rechargeableBatteryShutdownThresholdVoltage.HasValue)
            {
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("DeviceConfig RechargeableBatteryShutdownThreshold_V", "V", rechargeableBatteryShutdownThresholdVoltage.Value, 0.0M, this.MaximumAllowableBatteryVoltage);
                submitData.Add(this.ConvertBatteryVoltageToDspWord(rechargeableBatteryShutdownThresholdVoltage.Value));
            }

            return submitData;
        }

        /// <summary>
        /// Returns no words when the property is null and four zeros for Undefined. It returns a
        /// fixed four-value table for each of the three named chip modes, and throws for
        /// Inconsistent or any unrecognised choice.
        /// </summary>
        private IEnumerable<long> GetDioConfigurationData(PropertyItem deviceConfigModule)
        {
            var dioConfigModeProp = deviceConfigModule[DeviceConfigPropertyItemIds.EzairoDioConfigurationMode];
            if(dioConfigModeProp.IsNull())
            {
                return Enumerable.Empty<long>();
            }
            var dioConfigMode = dioConfigModeProp.AsChoice().Value;
            if(dioConfigMode == EzairoDioConfigurationChoice.Undefined)
            {
                return Enumerable.Repeat<long>(0,4);
            }
            if(dioConfigMode == EzairoDioConfigurationChoice.Ezairo7110ModeOne)
            {
                return new long[]{21, 23, 26, 25};
            }
            if(dioConfigMode == EzairoDioConfigurationChoice.Ezairo7110ModeTwo)
            {
                return new long[]{7, 9, 6, 8};
            }
            if(dioConfigMode == EzairoDioConfigurationChoice.Ezairo7150ModeOne)
            {
                return new long[] { 25, 26, 23, 24 };
            }
            if(dioConfigMode == EzairoDioConfigurationChoice.Inconsistent)
            {
                // Inconsistent is rejected by its own check so its message differs from the
                // generic unknown-choice error below.
                throw new InvalidOperationException("The \"inconsistent\" DIO configuration may not be written to the hearing aid");
            }
            throw new InvalidOperationException("The DIO configuration choice \"" + dioConfigMode.ChoiceIdentifier + "\" is not recognised");
        }

        /// <summary>
        /// Sends the lock command, then builds a fresh unlock action definition with its key set to
        /// newKey. It runs that action with a copy of the parameters that acts on the unlock
        /// definition instead of the device config module.
        /// </summary>
        private static void ApplyNewCommsUnlockKeyImmediately(EulearActionParams eulearActionParams, int newKey)
        {
            //send the comms lock first, so we make sure the updated comms unlock code is applied
            eulearActionParams.ConnectionAgent.SendData(0x800040L, new long[0]);

            var unlockAction = new EzairoCommsUnlockAction();
            var unlockActionResponse = unlockAction.CreateActionDefinition();
            unlockActionResponse[CommsUnlockActionIds.UnlockKey].AsNumeric().Value = (decimal)newKey;

            var eulearActionParamsCopy = eulearActionParams.CopyWithNewPropertyToActOn(unlockActionResponse);
            unlockAction.DoAction(eulearActionParamsCopy);
        }

        /// <summary>
        /// Zero is accepted; only negative values throw, with a message naming the property and the
        /// value.
        /// </summary>
        private static void ThrowIfLessThanZero(string name, decimal value)
        {
            if (value < 0.0M)
            {
                throw new InvalidOperationException(string.Format("Invalid value for {0} : {1}. {0} must be greater than 0.", name, value));
            }
        }

    }
}
