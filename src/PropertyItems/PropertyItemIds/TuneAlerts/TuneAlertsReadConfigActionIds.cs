/*
 * Supplies the fixed string key for the TuneAlerts read-config action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    public static class TuneAlertsReadConfigActionIds
    {
        public static readonly string Action = @"TuneAlertsReadConfigAction";
    }
}
