/*
 * Supplies the fixed string key for the TuneAlerts write-config action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    public static class TuneAlertsWriteConfigActionIds
    {
        public static readonly string Action = @"TuneAlertsWriteConfigAction";
    }
}
