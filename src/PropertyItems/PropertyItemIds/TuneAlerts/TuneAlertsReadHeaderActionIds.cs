/*
 * Holds the TuneAlerts read-header action key. EventNameToRead reuses the shared EventName key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    public static class TuneAlertsReadHeaderActionIds
    {
        public static readonly string Action = @"TuneAlertsReadHeaderAction";

        public static readonly string EventNameToRead = TuneAlertsCommonActionIds.EventName;
    }
}
