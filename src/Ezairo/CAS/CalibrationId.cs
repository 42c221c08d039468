namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    /// <summary>
    /// Scheme 2 calibration ids that CAS needs: the front input calibration and the output
    /// calibration its maximum output limits are compensated with.
    /// </summary>
    internal enum CalibrationId
    {
        Scheme2FrontInput = CalibrationIdsScheme2.CalibrationIdInputFront,
        Scheme2OutputCompensatedMaxPower = CalibrationIdsScheme2.CalibrationIdOutput,
    }
}
