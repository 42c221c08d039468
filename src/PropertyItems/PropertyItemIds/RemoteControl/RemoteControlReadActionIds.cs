/*
 * Holds the remote control read action key and, in the nested Out class, eight keys grouped under
 * it. These cover program, volume and battery values.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.RemoteControl
{
    public static class RemoteControlReadActionIds
    {   
        public static readonly string Action = @"RemoteControlReadAction";

        public static class Out
        {
            /// <summary>
            /// Unit tags such as _dB and _mV are part of each key's text, so they must match
            /// exactly.
            /// </summary>
            public static readonly string CurrentProgramIndex = @"CurrentProgramIndex";
            public static readonly string CurrentVolume_dB = @"CurrentVolume_dB";
            public static readonly string MaxVolume_dB = @"MaxVolume_dB";
            public static readonly string MinVolume_dB = @"MinVolume_dB";
            public static readonly string TotalNumberOfPrograms = @"TotalNumberOfPrograms";
            public static readonly string ValidProgramsMask = @"ValidProgramsMask";
            public static readonly string VolumeStepSize_dB = @"VolumeStepSize_dB";
            public static readonly string BatteryLevel_mV = @"BatteryLevel_mV";
        }
    }
}
