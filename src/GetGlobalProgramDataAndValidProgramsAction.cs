using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    #region ACTION

    /// <summary>
    /// Reads the global program data through the connection agent and returns it as four property
    /// items in a fixed order: enabled program indices, autoswitch program, whether autoswitch is
    /// hidden, and startup delay. The autoswitch, hidden and startup delay properties are built by
    /// DeviceProgramPropertiesCreator and then filled from the data read.
    /// </summary>
    internal class GetGlobalProgramDataAndValidProgramsAction : EulearAction
    {
        public GetGlobalProgramDataAndValidProgramsAction(int numPrograms, GlobalProgramDataReader globalProgramDataReader)
        {
            NumPrograms = numPrograms;
            GlobalProgramDataReader = globalProgramDataReader;
        }

        public int NumPrograms { get; private set; }
        public GlobalProgramDataReader GlobalProgramDataReader { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The device is read once, and that one info object feeds all four results.
            GlobalProgramDataInfo globalProgramDataInfo = GlobalProgramDataReader.ReadGlobalProgramData(eulearActionParams.ConnectionAgent);

            return new[]
            {
                CreateEnabledProgramsActionResult(globalProgramDataInfo),
                CreateAutoswitchProgramIndexActionResult(globalProgramDataInfo),
                CreateAutoswitchHiddenActionResult(globalProgramDataInfo),
                CreateStartupDelayActionResult(globalProgramDataInfo)
            };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(GetGlobalProgramDataAndValidProgramsActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic() { return true; }

        private PropertyItem CreateEnabledProgramsActionResult(GlobalProgramDataInfo globalProgramDataInfo)
        {
            var enabledProgramsProperty = new NumericCollectionPropertyItem(ReadGlobalProgramDataActionIds.Out.EnabledProgramIndices);
            // Checks each index from 0 to NumPrograms - 1. With 4 programs where only 0 and 2 are
            // valid, the result is [0, 2]. If none are valid the collection is empty.
            for (int programIndex = 0; programIndex < NumPrograms; programIndex++)
            {
                if (globalProgramDataInfo.IsValidProgramIndex(programIndex))
                {
                    enabledProgramsProperty.Values.Add(programIndex);
                }
            }

            return enabledProgramsProperty;
        }

        private PropertyItem CreateAutoswitchProgramIndexActionResult(GlobalProgramDataInfo globalProgramDataInfo)
        {
            // The choice property is built for NumPrograms programs, so the stored index is chosen
            // by its text ID.
            PropertyItem autoSwitchProperty = DeviceProgramPropertiesCreator.CreateAutoSwitchProperty(NumPrograms);

            // A negative index leaves the property at whatever default the creator gave it; 0 or
            // more selects the choice whose ID is that number as text.
            if (globalProgramDataInfo.AutoswitchProgramIndex >= 0)
            {
                autoSwitchProperty.SetById(globalProgramDataInfo.AutoswitchProgramIndex.ToString());
            }

            return autoSwitchProperty;
        }

        private static PropertyItem CreateAutoswitchHiddenActionResult(GlobalProgramDataInfo globalProgramDataInfo)
        {
            // Wraps the info's hidden flag in the creator's boolean property.
            return DeviceProgramPropertiesCreator.CreateAutoSwitchHiddenProperty().SetBool(globalProgramDataInfo.IsAutoswitchProgramIndexHidden());
        }

        private static PropertyItem CreateStartupDelayActionResult(GlobalProgramDataInfo globalProgramDataInfo)
        {
            // The delay is stored in seconds as a decimal.
            return DeviceProgramPropertiesCreator.CreateStartupDelayProperty().SetDecimal(globalProgramDataInfo.StartupDelaySeconds);
        }
    }

    #endregion
}
