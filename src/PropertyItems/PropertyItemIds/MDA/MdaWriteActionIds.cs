/*
 * Supplies the fixed string key for the MDA write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA
{
    public static class MdaWriteActionIds
    {
        public static readonly string Action = @"MdaWriteAction";
    }
}
