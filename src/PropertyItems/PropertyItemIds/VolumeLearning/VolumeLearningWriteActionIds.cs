/*
 * Supplies the fixed string key for the volume learning write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning
{
    public static class VolumeLearningWriteActionIds
    {
        public static readonly string Action = @"VolumeLearningWriteAction";
    }
}
