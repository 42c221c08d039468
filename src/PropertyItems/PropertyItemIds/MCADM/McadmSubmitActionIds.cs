/*
 * The field is declared public, but the internal class limits it to this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM
{
    internal static class McadmSubmitActionIds
    {
        public static readonly string Action = @"McadmSubmitAction";
    }
}
