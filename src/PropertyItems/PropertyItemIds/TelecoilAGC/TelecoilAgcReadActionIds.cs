/*
 * Holds the telecoil AGC read action key and, in the nested Out class, the
 * SmoothedInputLevel_dBSPL and AgcGain_dB keys.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilAGC
{
    public static class TelecoilAgcReadActionIds
    {
        public static readonly string Action = @"TelecoilAgcReadAction";

        public static class Out
        {
            public static readonly string SmoothedInputLevel_dBSPL = @"SmoothedInputLevel_dBSPL";
            public static readonly string AgcGain_dB = @"AgcGain_dB";
        }
    }
}
