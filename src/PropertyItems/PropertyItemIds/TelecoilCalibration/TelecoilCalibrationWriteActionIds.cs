/*
 * Supplies the fixed string key for the telecoil calibration write action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilCalibration
{
    public static class TelecoilCalibrationWriteActionIds
    {
        public static readonly string Action = @"TelecoilCalibrationWriteAction";
    }
}
