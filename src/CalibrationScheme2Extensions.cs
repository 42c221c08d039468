/*
 * Reads Scheme 2 calibration curves and values out of a calibration property group, with overloads
 * that first fetch that group from action parameters. Every curve lookup goes through one private
 * helper. The helper checks that the item exists, optionally keeps only the points inside the
 * group's lower and upper calibrated-frequency bounds, and rejects an empty result. The rear input
 * value comes from a single decimal when one is present; otherwise it is the mean of a
 * frequency-dependent curve. Every failure surfaces as InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi
{
  internal static class CalibrationScheme2Extensions
  {
    /// <summary>
    /// The `as` cast yields null both when the item is absent and when it is not a points item, so
    /// both cases raise the missing-item exception. Range filtering is inclusive at both ends: with
    /// bounds 100 and 1000 Hz, points at 100 and 1000 are kept and a point at 99 is dropped. The
    /// filtered result is a deferred query, so Any() evaluates it once and callers evaluate it
    /// again.
    /// </summary>
    private static IEnumerable<Point2D> GetCalibrationPointsFor(this PropertyGroup calibrationPropertyGroup, string propertyItemId, bool limitToCalibratedRange)
    {
      var item = calibrationPropertyGroup[propertyItemId] as PointsPropertyItem;
      if (item.IsNull())
      {
        throw new InvalidOperationException("Calibration points property item " + propertyItemId + " is missing.");
      }

      IEnumerable<Point2D> points;
      if (limitToCalibratedRange)
      {
        PropertyItem lowerBound = calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.CalibrationLowerBound_Hz];
        PropertyItem upperBound = calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.CalibrationUpperBound_Hz];

        if (lowerBound.IsNull() || upperBound.IsNull())
        {
          throw new InvalidOperationException("Cannot return limited calibration values; calibration range is not defined");
        }

        var lower = lowerBound.GetDecimal();
        var upper = upperBound.GetDecimal();
        points = from p in item.Value where p.X >= lower && p.X <= upper select p;
      }
      else
      {
        points = item.Value;
      }

      // The emptiness check runs after filtering, so a curve that lies wholly outside the
      // calibrated range also throws.
      if (!points.Any())
      {
        throw new InvalidOperationException("Calibration points property item " + propertyItemId + " has no values.");
      }

      return points;
    }

    /// <summary>
    /// Only this overload defaults limitToCalibratedRange to false; the other overloads require the
    /// caller to pass it.
    /// </summary>
    public static IEnumerable<Point2D> Scheme2FrontInputCal(this EulearActionParams eulearActionParams, bool limitToCalibratedRange = false)
    {
      return eulearActionParams.GetCalibrationPropertyGroup().Scheme2FrontInputCal(limitToCalibratedRange);
    }

    public static IEnumerable<Point2D> Scheme2FrontInputCal(this PropertyGroup calibrationPropertyGroup, bool limitToCalibratedRange)
    {
      return calibrationPropertyGroup.GetCalibrationPointsFor(PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.FrontInput_dB, limitToCalibratedRange);
    }

    public static IEnumerable<Point2D> Scheme2OutputCal(this EulearActionParams eulearActionParams, bool limitToCalibratedRange)
    {
      return eulearActionParams.GetCalibrationPropertyGroup().Scheme2OutputCal(limitToCalibratedRange);
    }

    public static IEnumerable<Point2D> Scheme2OutputCal(this PropertyGroup calibrationPropertyGroup, bool limitToCalibratedRange)
    {
      return calibrationPropertyGroup.GetCalibrationPointsFor(PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.Output_dB, limitToCalibratedRange);
    }

    public static decimal Scheme2SingleRearInputCal(this EulearActionParams eulearActionParams, bool limitToCalibratedRange)
    {
      return eulearActionParams.GetCalibrationPropertyGroup().Scheme2SingleRearInputCal(limitToCalibratedRange);
    }

    /// <summary>
    /// The order of lookups sets precedence: a scalar RearInput_dB wins over the
    /// frequency-dependent curve even when both exist.
    /// </summary>
    public static decimal Scheme2SingleRearInputCal(this PropertyGroup calibrationPropertyGroup, bool limitToCalibratedRange)
    {

      //first we check RearInput_dB; if it is there, we return it
      PropertyItem item = calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.RearInput_dB];
      if (item.IsNotNull())
      {
        return item.GetDecimal();
      }

      PropertyItem pPointsItem = calibrationPropertyGroup[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.FrequencyDependentRearInput_dB];
      // When limiting, the helper re-reads the same item, filters it to the calibrated range and
      // averages only those points; otherwise every point is averaged. For example, Y values 2, 4
      // and 9 at 50, 500 and 5000 Hz with bounds of 100 and 1000 give 4 when limited and 5 when
      // not.
      if (pPointsItem.IsNotNull())
      {
        PointCollection pointArray = pPointsItem.AsPoints().Value;
        if (pointArray.Count == 0)
        {
          throw new InvalidOperationException("The frequency-dependent rear mic calibration property is empty");
        }
        // Our best estimate of the relevant value is to take the average,
        // though this is only really useful for UI purposes if the property
        // is defined over a restricted range.
        return limitToCalibratedRange
          ? calibrationPropertyGroup.GetCalibrationPointsFor(PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.FrequencyDependentRearInput_dB, true).Average(p => p.Y)
          : pointArray.Average(p => p.Y);
      }

      throw new InvalidOperationException("Calibration group does not define a rear mic calibration property");
    }

  }
}
