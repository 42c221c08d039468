/*
 * Holds the string keys for the omni/directional logging module, its Enabled item, and its
 * OmniCount and DirectionalCount items.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.OmniDirectionalLogging
{
    public static class OmniDirectionalLoggingPropertyItemIds
    {
        public static readonly string OmniDirectionalLoggingModule = @"OmniDirectionalLoggingModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string OmniCount = @"OmniCount";
        public static readonly string DirectionalCount = @"DirectionalCount";
    }
}
