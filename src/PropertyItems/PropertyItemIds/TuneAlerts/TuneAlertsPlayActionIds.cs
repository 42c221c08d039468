/*
 * Holds the TuneAlerts play action key. EventNameToPlay reuses the shared EventName key rather
 * than its own literal.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    public static class TuneAlertsPlayActionIds
    {
        public static readonly string Action = @"TuneAlertsPlayAction";

        public static readonly string EventNameToPlay = TuneAlertsCommonActionIds.EventName;
    }
}
