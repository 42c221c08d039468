/*
 * Calibration ID numbers for the first scheme, 1 through 9, one constant per calibration kind.
 * Some of the same kinds have different numbers in CalibrationIdsScheme2; for example, output is 1
 * here and 3 there.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal static class CalibrationIdsScheme1
    {
        public const int CalibrationIdOutput = 1;
        public const int CalibrationIdGain = 2;
        public const int CalibrationIdOutputReference = 3;
        public const int CalibrationIdGainReference = 4;
        public const int CalibrationIdMicDelay = 5;
        public const int CalibrationIdMicSensitivity = 6;
        public const int CalibrationIdTelecoilSensitivity = 7;
        public const int CalibrationIdNumChannel = 8;
        public const int CalibrationIdFbcBulkDelay = 9;
    }
}
