using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Moves decibel levels given per band onto other bands, keeping the power. A band is named
    /// by its end frequency and runs from the end of the band below it (0 Hz for the first).
    /// </summary>
    public static class ChannelRemapper
    {
        /// <summary>
        /// One level per target end frequency, in the order given: the power of every source band
        /// (X = band end frequency in Hz, Y = level in dB) is spread evenly over its band, and
        /// each target band gets 10 * log10 of the power that falls within it. When the target
        /// bands are groups of source bands this is the decibel power sum of each group (0 dB
        /// and 0 dB give 3.01 dB), the same ends give the same levels back, and a target band
        /// inside one source band gets that band's power in proportion to its width. Power above
        /// the last target end is left out; above the last source end the last source band's
        /// power per Hz carries on.
        /// </summary>
        public static IEnumerable<decimal> RemapDecibelPowersForEndFrequencies(IEnumerable<Point2D> valuesByEndFrequencyHz, IEnumerable<decimal> targetEndFrequenciesHz)
        {
            var sourceBands = valuesByEndFrequencyHz.OrderBy(p => p.X).ToList();
            var levels_dB = new List<decimal>();
            decimal targetStartHz = 0;
            foreach (var targetEndHz in targetEndFrequenciesHz)
            {
                levels_dB.Add((decimal)(10.0 * Math.Log10(GetPowerBetween(sourceBands, targetStartHz, targetEndHz))));
                targetStartHz = targetEndHz;
            }
            return levels_dB;
        }

        private static double GetPowerBetween(IList<Point2D> sourceBands, decimal startHz, decimal endHz)
        {
            double power = 0;
            decimal sourceStartHz = 0;
            decimal lastBandWidthHz = 0;
            foreach (var band in sourceBands)
            {
                lastBandWidthHz = band.X - sourceStartHz;
                if (lastBandWidthHz > 0)
                {
                    power += PowerOf(band) * (double)(GetOverlapHz(sourceStartHz, band.X, startHz, endHz) / lastBandWidthHz);
                }
                sourceStartHz = band.X;
            }

            var lastBand = sourceBands.Last();
            if (lastBandWidthHz > 0 && endHz > lastBand.X)
            {
                power += PowerOf(lastBand) * (double)((endHz - Math.Max(startHz, lastBand.X)) / lastBandWidthHz);
            }
            return power;
        }

        private static decimal GetOverlapHz(decimal start1Hz, decimal end1Hz, decimal start2Hz, decimal end2Hz)
        {
            return Math.Max(0, Math.Min(end1Hz, end2Hz) - Math.Max(start1Hz, start2Hz));
        }

        private static double PowerOf(Point2D band)
        {
            return Math.Pow(10.0, (double)band.Y / 10.0);
        }
    }
}
