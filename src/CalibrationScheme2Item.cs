/*
 * Holds a calibration ID, its format specifier and its decimal values, none of which can be
 * reassigned after construction; the values sequence is kept as passed in.
 */
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
  internal class CalibrationScheme2Item
  {
    public CalibrationScheme2Item(int calibrationId, int formatSpecifier, IEnumerable<decimal> values)
    {
      CalibrationId = calibrationId;
      FormatSpecifier = formatSpecifier;
      Values = values;
    }

    public int CalibrationId { get; private set; }
    public int FormatSpecifier { get; private set; }
    public IEnumerable<decimal> Values { get; private set; }
  }
}
