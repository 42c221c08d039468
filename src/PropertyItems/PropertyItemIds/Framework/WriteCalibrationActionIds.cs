/*
 * Holds the id string naming the calibration write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
    public static class WriteCalibrationActionIds
    {
        public static readonly string Action = "WriteCalibrationAction";
    }
}
