/*
 * Holds the string keys for the telecoil calibration module and its TelecoilCalibrationGain item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilCalibration
{
    public static class TelecoilCalibrationPropertyItemIds
    {
        public static readonly string TelecoilCalibrationModule = @"TelecoilCalibrationModule";
        public static readonly string TelecoilCalibrationGain = @"TelecoilCalibrationGain";
    }
}
