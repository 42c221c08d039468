/*
 * Holds the three string keys for a tune-alert note: Duration_ms, Level_dB and Frequency_Hz.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    public static class TuneAlertsNotePropertyItemIds
    {
        public static readonly string Duration_ms = @"Duration_ms";
        public static readonly string Level_dB = @"Level_dB";
        public static readonly string Frequency_Hz = @"Frequency_Hz";
    }
}
