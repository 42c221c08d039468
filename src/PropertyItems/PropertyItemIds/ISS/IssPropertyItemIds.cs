/*
 * Holds the string keys for the ISS module and its two items. Enabled has the same text as the
 * Enabled keys of other modules.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ISS
{
    public static class IssPropertyItemIds
    {
        public static readonly string IssModule = @"IssModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string Threshold_dBSPL = @"Threshold_dBSPL";
    }
}
