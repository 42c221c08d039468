/*
 * Holds the TuneAlerts write action key. EventNameToWrite reuses the shared EventName key.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    public static class TuneAlertsWriteActionIds
    {
        public static readonly string Action = @"TuneAlertsWriteAction";

        public static readonly string EventNameToWrite = TuneAlertsCommonActionIds.EventName;
    }
}
