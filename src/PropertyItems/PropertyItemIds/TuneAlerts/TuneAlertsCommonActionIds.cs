/*
 * Holds the internal EventName key that the TuneAlerts play, read-header and write action classes
 * reuse.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    internal static class TuneAlertsCommonActionIds
    {
        public static readonly string EventName = @"EventName";
    }
}
