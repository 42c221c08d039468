/*
 * Supplies the fixed string key for the MFI write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI
{
    public static class MfiWriteActionIds
    {
        public static readonly string Action = @"MfiWriteAction";
    }
}
