/*
 * The field is declared public, but the internal class limits it to this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MixedMode
{
    internal static class MixedModeRecordDataActionIds
	{
        public static readonly string Action = @"MixedModeRecordDataAction";
    }
}
