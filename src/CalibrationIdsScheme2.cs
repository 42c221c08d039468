/*
 * Calibration ID numbers for the second scheme, 1 through 11. Several kinds shared with
 * CalibrationIdsScheme1 have different numbers here, so an ID only has meaning together with its
 * scheme. The lower and upper bound entries have no counterpart in the first scheme.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal static class CalibrationIdsScheme2
    {
        public const int CalibrationIdInputFront = 1;
        public const int CalibrationIdInputRear = 2;
        public const int CalibrationIdOutput = 3;
        public const int CalibrationIdMicDelay = 4;
        public const int CalibrationIdTelecoilSensitivity = 5;
        public const int CalibrationIdDaiSensitivity = 6;
        public const int CalibrationIdFbcBulkDelay = 7;
        public const int CalibrationIdDigitalAudioSensitivity = 8;
        public const int CalibrationIdFrequencyDependentInputRear = 9;
        public const int CalibrationIdCalibrationLowerBound = 10;
        public const int CalibrationIdCalibrationUpperBound = 11;
    }
}
