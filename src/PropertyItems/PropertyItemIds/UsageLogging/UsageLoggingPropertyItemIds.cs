/*
 * Holds the string keys for the usage logging module and its items. The _mins tails on the time
 * keys are part of their text.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging
{
    public static class UsageLoggingPropertyItemIds
    {
        public static readonly string UsageLoggingModule = @"UsageLoggingModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string TotalTime_mins = @"TotalTime_mins";
        public static readonly string ActivationCount = @"ActivationCount";
        public static readonly string ProgramTimes_mins = @"ProgramTimes_mins";
    }
}
