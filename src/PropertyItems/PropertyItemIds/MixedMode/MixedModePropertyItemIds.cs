/*
 * Holds the string keys for the mixed-mode module and its MicInputScale_dB and MixedMode items.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MixedMode
{
    public static class MixedModePropertyItemIds
    {
        public static readonly string MixedModeModule = @"MixedModeModule";
        public static readonly string MicInputScale_dB = @"MicInputScale_dB";
        public static readonly string MixedMode = @"MixedMode";
    }
}
