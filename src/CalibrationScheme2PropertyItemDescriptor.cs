/*
 * Describes how one property item maps to a Scheme 2 calibration entry: its calibration ID, data
 * type, data modifier, and a multiplier between property-item values and calibration values. The
 * constructor rejects a zero multiplier after assigning the fields, so no instance with a zero
 * multiplier is ever returned.
 */
using System;

namespace TorreVik.Eulear.EulearApi
{
  internal class CalibrationScheme2PropertyItemDescriptor
  {
    public CalibrationScheme2PropertyItemDescriptor(string propertyItemId, int calibrationId, int dataType, int dataModifier, decimal propertyItemToCalValuesMultiplier = 1m)
    {
      PropertyItemId = propertyItemId;
      CalibrationId = calibrationId;
      DataType = dataType;
      DataModifier = dataModifier;
      PropertyItemToCalValuesMultiplier = propertyItemToCalValuesMultiplier;
      if (propertyItemToCalValuesMultiplier == 0)
      {
        throw new ArgumentException("PropertyItemToCalValuesMultiplier cannot be zero");
      }
    }

    public string PropertyItemId { get; private set; }
    public int CalibrationId { get; private set; }
    public int DataType { get; private set; }
    public int DataModifier { get; private set; }
    public decimal PropertyItemToCalValuesMultiplier { get; private set; }
    /// <summary>
    /// Combines type and modifier with a bitwise OR; for example, DataType16BitValue 0x40 with
    /// DataModifierNegative 0x02 gives 0x42.
    /// </summary>
    public int FormatSpecifier { get { return DataType | DataModifier; } }
  }
}
