/*
 * Supplies the fixed string key for the WDRC acclimatisation logging write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WDRCAcclimatisation
{
    public static class WdrcAcclimatisationLoggingWriteActionIds
    {
        public static readonly string Action = @"WdrcAcclimatisationLoggingWriteAction";
    }
}
