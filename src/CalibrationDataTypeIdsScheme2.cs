namespace TorreVik.Eulear.EulearApi
{
  /// <summary>
  /// Format specifier parts: a data type constant is OR-ed with a data modifier constant.
  /// </summary>
  internal class CalibrationDataTypeIdsScheme2
  {
    // Evenly spaced frequency response data (like responses and calibration curves)
    public const int DataTypeEvenlySpacedFrequencyResponse = 0x00;

    // 16-bit data would be sent in the low 16 bits of a 32 bit packet
    public const int DataType16BitValue = 0x40;

    /// <summary>
    /// Signed is zero, so OR-ing it leaves the data type unchanged.
    /// </summary>
    public const int DataModifierSigned = 0x00;
    public const int DataModifierPositive = 0x01;
    public const int DataModifierNegative = 0x02;
  }
}
