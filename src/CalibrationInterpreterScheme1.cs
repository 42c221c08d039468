using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi
{
  /// <summary>
  /// Builds calibration curves sampled at FFT bin centre frequencies so bin-range averages need no
  /// interpolation.
  /// </summary>
  internal class CalibrationInterpreterScheme1
  {
    public CalibrationInterpreterScheme1(PropertyItem calibration, IEnumerable<decimal> gainAdjusts, FftBins fftBins)
    {
      // Calibration items have an offset which is Cal Reference Curve
      const int outputCalItemId = 1;
      // Each reference item supplies a single offset added to every value of its matching
      // calibration item.
      const int outputCalRefItemId = 3;
      const int gainCalItemId = 2;
      const int gainCalRefItemId = 4;

      TotalGainCalPoints = CreateCalAsPointsAtFftBinFrequencies(calibration, fftBins, gainCalItemId, gainCalRefItemId);
      TotalOutputCalPoints = CreateCalAsPointsAtFftBinFrequencies(calibration, fftBins, outputCalItemId, outputCalRefItemId);
      // Zips bin centre frequencies with gain adjusts; the shorter sequence is assumed to set the
      // point count.
      GainAdjustPoints = new PointCollection(fftBins.GetBinCentreFrequenciesHz().ZipToPointsWith(gainAdjusts));
    }

    public PointCollection GainAdjustPoints { get; private set; }

    public PointCollection TotalGainCalPoints { get; private set; }

    public PointCollection TotalOutputCalPoints { get; private set; }

    /// <summary>
    /// Pick cal values at the FFT bin frequencies and adjust the decibel values by the "offset" curve. We use the FFT bin frequencies
    /// so we can sum averages for a range of fft bins without having to do an interpolation for each point in the range
    /// </summary>
    /// <returns>A PointCollection of the Output measure curve that is a sum of the actual cal value at an FFT bin frequency
    /// plus the Output Cal Reference Curve. Count := fftBins.Count. XValue increments according to Spacing_Hz of FftBins. YValue Measured Output In dB. </returns>
    private static PointCollection CreateCalAsPointsAtFftBinFrequencies(PropertyItem calibration, 
                                                                        FftBins fftBins, 
                                                                        int calId, 
                                                                        int calRefId)
    {
      var refCurve = GetCalItem(calibration, calRefId);
      // Only the first value of the reference curve is used; an empty curve throws here.
      decimal refOffset = refCurve.Values[0];
      var gainCalPerFrequency = GetCalItem(calibration, calId);
      // Example: values 10 and 12 with offset 3 give 13 and 15 at the first two bin centres.
      var points = fftBins.GetBinCentreFrequenciesHz().ZipToPointsWith(gainCalPerFrequency.Values.Select(d => d + refOffset));
      return new PointCollection(points);
    }

    private static NumericCollectionPropertyItem GetCalItem(PropertyItem calibration, int id)
    {
      // Ids are looked up as invariant-culture strings, so "1" never picks up locale formatting;
      // the cast throws if the item is of another type.
      return (NumericCollectionPropertyItem) calibration[id.ToString(CultureInfo.InvariantCulture)];
    }

    public decimal GetTotalOutputCalForFrequency(decimal frequencyHz)
    {
      return TotalOutputCalPoints.GetInterpolatedYValueAt(frequencyHz);
    }

    public decimal GetTotalGainCalWithGainAdjustForFrequency(decimal frequencyHz)
    {
      return TotalGainCalPoints.GetInterpolatedYValueAt(frequencyHz) + GainAdjustPoints.GetInterpolatedYValueAt(frequencyHz);
    }

    public decimal GetTotalInputCalWithGainAdjustForFrequency(decimal frequencyHz)
    {
      // Input cal is output minus gain, e.g. output 90 and gain 30 with adjust 2 gives 58.
      return GetTotalOutputCalForFrequency(frequencyHz) - GetTotalGainCalWithGainAdjustForFrequency(frequencyHz);
    }

    public decimal GetAverageOutputCalForFftBins(int startBin, int binCount)
    {
      return GetAverageForFftBins(TotalOutputCalPoints, startBin, binCount);
    }

    private static decimal GetAverageForFftBins(ICollection<Point2D> pointsIndexedByFftBin, int startBin, int binCount)
    {
      var numberOfBins = pointsIndexedByFftBin.Count;
      // Rejects empty ranges and ranges past the last bin; with 64 bins, start 60 and count 5
      // fails.
      if (startBin < 0 || binCount < 1 || startBin + binCount > numberOfBins)
      {
        throw new ArgumentException("Invalid bin range for averaging. Start bin: " + startBin + ", Count: " + binCount + 
          ". The start bin must be 0 or higher, Count must be at least 1 and there are " + numberOfBins + " bins available." );
      }

      // Points are indexed by bin, so skipping by start bin relies on one point per bin in order.
      return pointsIndexedByFftBin.Skip(startBin).Take(binCount).Average(x => x.Y);
    }

    public decimal GetAverageGainCalWithoutGainAdjustForFftBins(int startBin, int binCount)
    {
      return GetAverageForFftBins(TotalGainCalPoints, startBin, binCount);
    }

    public decimal GetAverageGainCalAndGainAdjustForFftBins(int startBin, int binCount)
    {
      // Averaging the two curves separately and summing equals averaging their sum because both
      // cover the same bins.
      return GetAverageForFftBins(TotalGainCalPoints, startBin, binCount) + GetAverageForFftBins(GainAdjustPoints, startBin, binCount);
    }

    public decimal GetAverageInputCalWithoutGainAdjustForFftBins(int startBin, int binCount)
    {
      return GetAverageOutputCalForFftBins(startBin, binCount) - GetAverageGainCalWithoutGainAdjustForFftBins(startBin, binCount);
    }

    public decimal GetAverageInputCalAndGainAdjustForFftBins(int startBin, int binCount)
    {
      return GetAverageOutputCalForFftBins(startBin, binCount) - GetAverageGainCalAndGainAdjustForFftBins(startBin, binCount);
    }
  }
}
