/*
 * Supplies the fixed string key for the MDA read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA
{
    public static class MdaReadActionIds
    {
        public static readonly string Action = @"MdaReadAction";
    }
}
