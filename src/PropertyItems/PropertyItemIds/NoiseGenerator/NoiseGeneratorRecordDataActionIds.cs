/*
 * Internal key for the noise generator record-data action, usable only inside this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseGenerator
{
    internal static class NoiseGeneratorRecordDataActionIds
    {
        internal static readonly string Action = @"NoiseGeneratorRecordDataAction";
    }
}
