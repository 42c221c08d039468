/*
 * Holds the set-program-and-volume-step action key and two keys beside it. Its ProgramIndexToSet
 * has the same text as the one in RemoteControlSetProgramActionIds.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RemoteControl
{
    public static class RemoteControlSetProgramAndVolumeStepActionIds
    {
        public static readonly string Action = @"RemoteControlSetProgramAndVolumeStepAction";

        public static readonly string VolumeStepToSet_dB = @"VolumeStepToSet_dB";
        public static readonly string ProgramIndexToSet = @"ProgramIndexToSet";
    }
}
