/*
 * Reads global program data from the device and writes it into the Programs group of the device
 * being acted on: the autoswitch program index, whether that program is hidden, and the startup
 * delay in seconds. The reader does the device I/O and returns a GlobalProgramDataInfo, and the
 * two helpers only set properties. The action returns no items and is public.
 */
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    class ReadGlobalProgramDataAction : EulearAction
    {
        public ReadGlobalProgramDataAction(int numPrograms, GlobalProgramDataReader globalProgramDataReader)
        {
            NumPrograms = numPrograms;
            GlobalProgramDataReader = globalProgramDataReader;
        }

        public int NumPrograms { get; private set; }

        public GlobalProgramDataReader GlobalProgramDataReader { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var programsGroup = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.Programs];
            var globalProgramDataInfo = GlobalProgramDataReader.ReadGlobalProgramData(eulearActionParams.ConnectionAgent);
            UpdateAutoswitchProperties(globalProgramDataInfo, programsGroup);
            UpdateStartupDelayProperty(globalProgramDataInfo, programsGroup);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(ReadGlobalProgramDataActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static void UpdateAutoswitchProperties(GlobalProgramDataInfo globalProgramDataInfo, PropertyItem programsGroup)
        {
            // Resetting to None first means a negative index from the device leaves no autoswitch
            // selection from an earlier read. In that case the hidden flag keeps its previous
            // value.
            programsGroup[StandardPropertyItemIds.AutoSwitchProgramIndex].SetByChoice(Choice.None);
            if (globalProgramDataInfo.AutoswitchProgramIndex >= 0)
            {
                // The choice is selected by the index string; for example, index 1 selects id "1".
                // Hidden is true when that index's bit is missing from the valid mask; for
                // example, index 1 with mask 0b101 gives bit 2, and 5 & 2 is 0.
                programsGroup[StandardPropertyItemIds.AutoSwitchProgramIndex].SetById(globalProgramDataInfo.AutoswitchProgramIndex.ToString());
                programsGroup[StandardPropertyItemIds.AutoSwitchProgramIsHidden].SetBool(globalProgramDataInfo.IsAutoswitchProgramIndexHidden());
            }
        }


        private static void UpdateStartupDelayProperty(GlobalProgramDataInfo globalProgramDataInfo, PropertyItem programsGroup)
        {
            // The decimal delay is copied as read, with no range check here.
            programsGroup[StandardPropertyItemIds.StartupDelay_s].SetDecimal(globalProgramDataInfo.StartupDelaySeconds);
        }
    }
}
