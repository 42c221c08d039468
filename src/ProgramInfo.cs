/*
 * Views one program slot of a device's property tree. The slot is the child of the Programs group
 * named by its index, while the autoswitch index and the hidden flag sit on the Programs group
 * itself. Every property re-reads the underlying items on each access, so values follow the
 * current tree, and IsEnabled writes straight into it. ShouldBeClearedOnWrite and
 * ThrowIfProgramIsAutoswitchAndDisabled combine these flags.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;

namespace TorreVik.Eulear.EulearApi
{
    class ProgramInfo
    {
        public ProgramInfo(Device device, int programIndex)
        {
            Index = programIndex;
            ProgramsGroup = device.Properties[StandardPropertyItemIds.Programs];
            // Program groups are keyed by the index as a decimal string; for example, index 3
            // looks up child "3".
            ProgramGroup = ProgramsGroup[Index.ToString()];
        }

        private PropertyItem ProgramsGroup { get; set; }

        public int Index { get; private set; }

        public PropertyItem ProgramGroup { get; private set; }

        public bool IsEnabled
        {
            get { return IsEnabledChoiceProperty.Value.Equals(BooleanChoice.True); }

            set { IsEnabledChoiceProperty.Value = BooleanChoice.FromBool(value); }
        }

        private ChoicePropertyItem IsEnabledChoiceProperty
        {
            get { return ProgramGroup[StandardPropertyItemIds.ProgramEnabled].AsChoice(); }
        }

        public bool IsHidden
        {
            // The hidden flag is one value for the whole Programs group, not per program, so it
            // only concerns the autoswitch program.
            get { return AutoSwitchProgramIsHiddenChoiceProperty.Value.Equals(BooleanChoice.True); }
        }

        private ChoicePropertyItem AutoSwitchProgramIsHiddenChoiceProperty
        {
            get { return ProgramsGroup[StandardPropertyItemIds.AutoSwitchProgramIsHidden].AsChoice(); }
        }

        public bool IsAutoSwitchProgram
        {
            // True when the autoswitch choice's identifier equals this index as a string, for
            // example "2" for program 2.
            get { return AutoSwitchProgramIndexChoiceProperty.Value.ChoiceIdentifier == IndexAsString; }
        }

        private ChoicePropertyItem AutoSwitchProgramIndexChoiceProperty
        {
            get { return ProgramsGroup[StandardPropertyItemIds.AutoSwitchProgramIndex].AsChoice(); }
        }

        private string IndexAsString
        {
            get { return Index.ToString(); }
        }

        public bool ShouldBeClearedOnWrite
        {
            // A program is cleared when it is disabled, or when it is the autoswitch program and
            // that slot is hidden. For example, an enabled program 2 that is the hidden autoswitch
            // slot is still cleared.
            get { return !IsEnabled || (IsAutoSwitchProgram && IsHidden); }
        }

        public void ThrowIfProgramIsAutoswitchAndDisabled()
        {
            // Only a disabled program that is also the autoswitch target throws. A disabled
            // program that is not the target passes.
            if (!IsEnabled && IsAutoSwitchProgram)
            {
                throw new System.InvalidOperationException("AutoSwitch program cannot be set to a disabled program");
            }
        }
    }
}
