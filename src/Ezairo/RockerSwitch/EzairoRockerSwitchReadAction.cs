/*
 * Reads the rocker-switch block from the device and decodes it into the device's existing
 * rocker-switch properties. Nothing is returned. The first three words are decoded in order:
 * enabled flag, mode word and threshold word. Enabled is always updated. Threshold and mode are
 * updated only when the switch is enabled. Mode word 1 together with the special threshold word is
 * decoded as the program-only mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.RockerSwitch
{
    using PropertyItems;
    using PropertyItems.Choices;
    using PropertyItems.PropertyItemIds.Framework;
    using PropertyItems.PropertyItemIds.RockerSwitch;

    internal class EzairoRockerSwitchReadAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The call sequence matches the write action's Write(0, …), and the three words used
            // below come in the same order the write action sends them.
            var readValues = EzairoRockerSwitchCommon.CreateBlockReaderWriter(eulearActionParams).Read(0, 1);
            var globalModules = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.GlobalModules];
            var rockerSwitchModule = globalModules[RockerSwitchPropertyItemIds.RockerSwitchModule];

            SetReadValuesIntoProperties(rockerSwitchModule, readValues);

            // The decoded values go into the device's properties, so the action result is empty.
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(RockerSwitchReadActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static void SetReadValuesIntoProperties(PropertyItem rockerSwitchModule, IEnumerable<long> readValues)
        {
            var receivedValues = readValues.ToList();
            // Any nonzero word counts as enabled, not only 1.
            var enabled = receivedValues[0] != 0;
            var mode = receivedValues[1];
            var thresholdWord = receivedValues[2];
            // The threshold is stored in tenths of a second, so word 30 becomes 3.0 s.
            var thresholdS = thresholdWord / 10m;

            rockerSwitchModule[RockerSwitchPropertyItemIds.Enabled].SetBool(enabled);

            // When the switch is disabled, the threshold and mode properties keep their previous
            // values.
            if (!enabled)
            {
                return;
            }

            var isProgramOnlyMode =
                thresholdWord == EzairoRockerSwitchCommon.SpecialCaseThresholdWordForProgramOnlyMode && mode == EzairoRockerSwitchCommon.ModeWordShortPressProgramLongPressVolume;

            // In program-only mode the threshold word is only a marker (838860.7 s if scaled), so
            // the stored threshold is left alone.
            if (!isProgramOnlyMode)
            {
                rockerSwitchModule[RockerSwitchPropertyItemIds.LongPressThreshold_s].SetDecimal(thresholdS);
            }

            var modeProperty = rockerSwitchModule[RockerSwitchPropertyItemIds.Mode];
            switch (mode)
            {
                case EzairoRockerSwitchCommon.ModeWordShortPressVolumeLongPressProgram:
                    modeProperty.SetByChoice(RockerSwitchModeChoice.ShortPressVolumeLongPressProgram);
                    break;
                case EzairoRockerSwitchCommon.ModeWordShortPressProgramLongPressVolume:
                    modeProperty.SetByChoice(isProgramOnlyMode
                                                    ? RockerSwitchModeChoice.ShortPressProgram
                                                    : RockerSwitchModeChoice.ShortPressProgramLongPressVolume);
                    break;
                case EzairoRockerSwitchCommon.ModeWordShortPressVolumeLongPressReleaseProgram:
                    modeProperty.SetByChoice(RockerSwitchModeChoice.ShortPressVolumeLongPressReleaseProgram);
                    break;
                default:
                    // Enabled has already been written before this throws, so an unknown mode
                    // leaves the module partly updated.
                    throw new InvalidOperationException("Cannot set read RockerSwitch values into Properties. Unknown Mode '" + mode + "'");
            }
        }
    }
}
