/*
 * Internal key for the noise generator submit action, usable only inside this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseGenerator
{
    internal static class NoiseGeneratorSubmitActionIds
    {
        internal static readonly string Action = @"NoiseGeneratorSubmitAction";
    }
}
