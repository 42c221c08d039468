/*
 * Names the two calibration ID numberings, one value for each of the CalibrationIdsScheme1 and
 * CalibrationIdsScheme2 constant classes.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal enum CalibrationScheme
    {
        Scheme1, Scheme2
    }
}
