/*
 * Derives the ADRO update rate in hertz from the sample rate, the bin count and a decimation code
 * held in bits 4 to 6 of the variant; the whole calculation runs in the constructor.
 */
using System;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    internal class WolverineAdroUpdateRateCalculator
    {
        public WolverineAdroUpdateRateCalculator(FftBins fftBins, int adroVariant)
        {
            FftBins = fftBins;
            AdroVariant = adroVariant;
            // Must be set before CalculateUpdateRate, which reads it through
            // CalculateDecimationFactor.
            DecimationId = GetDecimationId();
            UpdateRateHz = CalculateUpdateRate();
        }

        private int DecimationId { get; set; }
        private int AdroVariant { get; set; }
        private FftBins FftBins { get; set; }
        public decimal UpdateRateHz { get; set; }

        private int GetDecimationId()
        {
            // For example, variant 0x23 masks to 0x20 and shifts to code 2.
            return (AdroVariant & 0x70) >> 4;
        }

        private decimal CalculateUpdateRate()
        {
            // For example, 16000 Hz, 64 bins and factor 2 give 16000 / 128 = 125 Hz.
            return FftBins.SampleRateHz / (FftBins.NumberOfBins * CalculateDecimationFactor());
        }

        private decimal CalculateDecimationFactor()
        {
            switch (DecimationId)
            {
                case 0:
                    // Code 0 makes the denominator 128 whatever the bin count, so the rate is the
                    // sample rate divided by 128.
                    return 128M / FftBins.NumberOfBins;
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                    return 4;
                case 4:
                    return 8;
                case 5:
                    return 16;
                default:
                    // Codes 6 and 7 throw, and because this runs from the constructor, no
                    // calculator is created.
                    throw new InvalidOperationException("Unknown decimation code in Adro variant. Variant = 0x" + AdroVariant.ToString("X2") + ", Decimation code = " + DecimationId);
            }
        }
    }
}
