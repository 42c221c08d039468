/*
 * Supplies the fixed string key for the WDRC acclimatisation logging read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation
{
    public static class WdrcAcclimatisationLoggingReadActionIds
    {
        public static readonly string Action = @"WdrcAcclimatisationLoggingReadAction";
    }
}
