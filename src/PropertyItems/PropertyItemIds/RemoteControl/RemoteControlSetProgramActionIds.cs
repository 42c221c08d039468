/*
 * Holds the remote control set-program action key and the ProgramIndexToSet key beside it.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RemoteControl
{
    public static class RemoteControlSetProgramActionIds
    {
        public static readonly string Action = @"RemoteControlSetProgramAction";

        public static readonly string ProgramIndexToSet = @"ProgramIndexToSet";
    }
}
