/*
 * Holds the string keys for the WDRC acclimatisation logging module and its Enabled,
 * AdaptionTime_s and CurrentPercentLevel items.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation
{
    public static class WdrcAcclimatisationLoggingPropertyItemIds
    {
        public static readonly string WdrcAcclimatisationLoggingModule = @"WdrcAcclimatisationLoggingModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string AdaptionTime_s = @"AdaptionTime_s";
        public static readonly string CurrentPercentLevel = @"CurrentPercentLevel";
    }
}
