using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// The FFT bins from 0 Hz up towards the Nyquist rate (half the sample rate). Each bin is
    /// NyquistRateHz / NumberOfBins wide and bin k is centred on k bin widths, so bin 0 is centred
    /// on 0 Hz and bin k ends half a bin above its centre. At 16000 Hz with 64 bins the width is
    /// 125 Hz, the centres are 0, 125, ..., 7875 Hz and the ends 62.5, 187.5, ..., 7937.5 Hz.
    /// </summary>
    public class FftBins
    {
        public FftBins(decimal sampleRateHz, int numberOfBins)
        {
            SampleRateHz = sampleRateHz;
            NumberOfBins = numberOfBins;
        }

        public int NumberOfBins { get; private set; }

        public decimal SampleRateHz { get; private set; }

        public decimal NyquistRateHz
        {
            get { return SampleRateHz / 2; }
        }

        public decimal FrequencyBinWidthHz()
        {
            return NyquistRateHz / NumberOfBins;
        }

        public decimal FrequencyHalfBinWidthHz()
        {
            return FrequencyBinWidthHz() / 2;
        }

        /// <summary>
        /// The bin whose range, from just above the previous bin's end up to its own end, holds
        /// the frequency: the nearest centre, with a frequency exactly on a bin end going to the
        /// lower bin. Frequencies beyond the first or last bin give that bin. At 16000 Hz with 64
        /// bins, 500 Hz gives bin 4 and 5500 Hz gives bin 44.
        /// </summary>
        public int GetBinForFrequency(decimal frequencyHz)
        {
            var bin = (int)Math.Ceiling(frequencyHz / FrequencyBinWidthHz() - 0.5m);
            return Math.Max(0, Math.Min(NumberOfBins - 1, bin));
        }

        public decimal GetEndFrequencyForBin(int bin)
        {
            return GetCentreFrequencyForBin(bin) + FrequencyHalfBinWidthHz();
        }

        public IEnumerable<decimal> GetBinEndFrequenciesHz()
        {
            return Enumerable.Range(0, NumberOfBins).Select(GetEndFrequencyForBin);
        }

        public IEnumerable<decimal> GetBinCentreFrequenciesHz()
        {
            return Enumerable.Range(0, NumberOfBins).Select(GetCentreFrequencyForBin);
        }

        /// <summary>
        /// The curve given by the points read at each bin centre frequency, interpolated linearly
        /// and held flat beyond the first and last points (see PointCollection).
        /// </summary>
        public IEnumerable<decimal> InterpolateToBins(IEnumerable<Point2D> points)
        {
            var curve = new PointCollection(points);
            return GetBinCentreFrequenciesHz().Select(curve.GetInterpolatedYValueAt).ToList();
        }

        private decimal GetCentreFrequencyForBin(int bin)
        {
            return bin * FrequencyBinWidthHz();
        }
    }
}
