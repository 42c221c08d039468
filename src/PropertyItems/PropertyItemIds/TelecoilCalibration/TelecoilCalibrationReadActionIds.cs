/*
 * Supplies the fixed string key for the telecoil calibration read action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilCalibration
{
    public static class TelecoilCalibrationReadActionIds
    {
        public static readonly string Action = @"TelecoilCalibrationReadAction";
    }
}
