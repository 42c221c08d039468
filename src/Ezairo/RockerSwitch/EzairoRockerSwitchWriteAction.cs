/*
 * Encodes the device's rocker-switch properties into three words and writes them as one block. The
 * words are the enabled flag, the mode word and the threshold in tenths of a second. The threshold
 * is range-checked and the mode must be in the map before anything is written. ShortPressProgram
 * reuses mode word 1 and replaces the threshold with the special value, which the read action uses
 * to recognize that mode.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.RockerSwitch
{
    using System;
    using System.Collections.Generic;

    using TorreVik.Eulear.Utilities;

    using PropertyItems;
    using PropertyItems.Choices;
    using PropertyItems.PropertyItemIds.Framework;
    using PropertyItems.PropertyItemIds.RockerSwitch;

    internal class EzairoRockerSwitchWriteAction : EulearAction
    {
        /// <summary>
        /// Two choices map to the same mode word 1. Only the threshold written later tells them
        /// apart.
        /// </summary>
        private static readonly Dictionary<RockerSwitchModeChoice, long> ModeChoiceToModeWordMap =
            new Dictionary<RockerSwitchModeChoice, long>
                {
                    { RockerSwitchModeChoice.ShortPressVolumeLongPressProgram, EzairoRockerSwitchCommon.ModeWordShortPressVolumeLongPressProgram },
                    { RockerSwitchModeChoice.ShortPressProgramLongPressVolume, EzairoRockerSwitchCommon.ModeWordShortPressProgramLongPressVolume },
                    { RockerSwitchModeChoice.ShortPressProgram, EzairoRockerSwitchCommon.ModeWordShortPressProgramLongPressVolume },
                    { RockerSwitchModeChoice.ShortPressVolumeLongPressReleaseProgram, EzairoRockerSwitchCommon.ModeWordShortPressVolumeLongPressReleaseProgram },
                };

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            IEnumerable<long> submitData = GetSubmitData(eulearActionParams);

            // The validation in GetSubmitData runs before the block writer is created, so a throw
            // there means nothing is written.
            EzairoRockerSwitchCommon.CreateBlockReaderWriter(eulearActionParams).Write(0, submitData);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(RockerSwitchWriteActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static IEnumerable<long> GetSubmitData(EulearActionParams eulearActionParams)
        {
            var submitData = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.GlobalModules][RockerSwitchPropertyItemIds.RockerSwitchModule];

            var enabled = submitData[RockerSwitchPropertyItemIds.Enabled].AsBool();
            var thresholdSeconds = submitData[RockerSwitchPropertyItemIds.LongPressThreshold_s].GetDecimal();
            // The threshold is stored in tenths of a second. Example: 2.54 s becomes 25.4, which
            // rounds to word 25.
            var thresholdWord = (long)CommonMath.StandardRound(thresholdSeconds * 10, 0);
            var mode = (RockerSwitchModeChoice)submitData[RockerSwitchPropertyItemIds.Mode].AsChoice().Value;

            // The range check uses the seconds value and applies even when the switch is disabled
            // or the mode is ShortPressProgram.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("LongPressThreshold", "seconds", thresholdSeconds, .1m, 10m);

            if (!ModeChoiceToModeWordMap.ContainsKey(mode))
            {
                throw new InvalidOperationException("Cannot write RockerSwitch. Unknown Mode '" + mode + "'");
            }

            var modeWord = ModeChoiceToModeWordMap[mode];
            var adjustedThresholdWord = thresholdWord;

            if (mode.Equals(RockerSwitchModeChoice.ShortPressProgram))
            {
                // Firmware wants a threshold of 8388607 if Mode = ShortPressProgram.
                adjustedThresholdWord = EzairoRockerSwitchCommon.SpecialCaseThresholdWordForProgramOnlyMode;
            }

            // The word order must match the read action's indices: 0 enabled, 1 mode, 2 threshold.
            return new long[] { enabled ? 1 : 0, modeWord, adjustedThresholdWord };
        }
    }
}
