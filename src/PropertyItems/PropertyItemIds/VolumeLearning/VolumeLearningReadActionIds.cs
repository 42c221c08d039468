/*
 * Supplies the fixed string key for the volume learning read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VolumeLearning
{
    public static class VolumeLearningReadActionIds
    {
        public static readonly string Action = @"VolumeLearningReadAction";
    }
}
