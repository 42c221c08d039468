namespace TorreVik.Eulear.EulearApi.Wolverine.MixedMode
{
    /// <summary>
    /// Wolverine calibration items are named by their scheme 1 id, so ToString() of a constant
    /// gives the item name.
    /// </summary>
    internal static class WolverineCalibrationIds
    {
        public const int TcSens_dB1 = CalibrationIdsScheme1.CalibrationIdTelecoilSensitivity;
    }
}
