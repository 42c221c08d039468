/*
 * Maps compression ratios to and from indices of a fixed 128-entry table. GetTableIndex picks the
 * entry nearest a requested ratio, and GetCompressionRatio reads the value at an index.
 * GetTableIndex never returns index 0, and the last entry stands for the infinite ratio.
 */
using System;

namespace TorreVik.Eulear.EulearApi
{
    internal static class WdrcCompressionRatioTable
    {
        /// <summary>
        /// The last table entry; any ratio at or above it maps to the last index, 127.
        /// </summary>
        public const decimal CompressionRatioInfinite = 20;

        // Transducer will set the compression ratio to the index of the value with the closest value in this table
        public static readonly decimal[] CompressionRatios = new[]
            {
                0.225m, 0.225m, 0.250m, 0.275m, 0.300m, 0.325m, 0.350m, 0.375m, 0.400m, 0.425m,
                0.450m, 0.475m, 0.500m, 0.525m, 0.550m, 0.575m, 0.600m, 0.625m, 0.650m, 0.675m,
                0.700m, 0.725m, 0.750m, 0.775m, 0.800m, 0.825m, 0.850m, 0.875m, 0.900m, 0.925m,
                0.950m, 0.975m, 1.000m, 1.010m, 1.020m, 1.031m, 1.042m, 1.053m, 1.064m, 1.075m,
                1.087m, 1.099m, 1.111m, 1.124m, 1.136m, 1.149m, 1.163m, 1.176m, 1.190m, 1.205m,
                1.220m, 1.235m, 1.250m, 1.266m, 1.282m, 1.299m, 1.316m, 1.333m, 1.351m, 1.370m,
                1.389m, 1.408m, 1.429m, 1.449m, 1.471m, 1.493m, 1.515m, 1.538m, 1.563m, 1.587m,
                1.613m, 1.639m, 1.667m, 1.695m, 1.724m, 1.754m, 1.786m, 1.818m, 1.852m, 1.887m,
                1.923m, 1.961m, 2.000m, 2.041m, 2.083m, 2.128m, 2.174m, 2.222m, 2.273m, 2.326m,
                2.381m, 2.439m, 2.500m, 2.564m, 2.632m, 2.703m, 2.778m, 2.857m, 2.941m, 3.030m,
                3.125m, 3.226m, 3.333m, 3.448m, 3.571m, 3.704m, 3.846m, 4.000m, 4.167m, 4.348m,
                4.545m, 4.762m, 5.000m, 5.263m, 5.556m, 5.882m, 6.250m, 6.667m, 7.143m, 7.692m,
                8.333m, 9.091m, 10.00m, 11.111m, 12.50m, 14.286m, 16.667m, CompressionRatioInfinite
            };
        public static int GetTableIndex(decimal compressionRatio)
        {
            // Ratios below entry 1 clamp to index 1, and index 0, which holds the same value, is
            // skipped; e.g. 0.1 returns 1.
            if (compressionRatio < CompressionRatios[1])
            {
                return 1;
            }
            if (compressionRatio >= CompressionRatios[CompressionRatios.Length - 1])
            {
                return CompressionRatios.Length - 1;
            }
            // Anything strictly between 16.667 and 20 returns 126, the last finite entry, even
            // when it is closer to 20; e.g. 19.9 gives 126.
            if (compressionRatio > CompressionRatios[CompressionRatios.Length - 2])
            {
                return CompressionRatios.Length - 2;
            }
            // Otherwise the loop scans indices 1 to Length-2 for the smallest absolute difference,
            // and strict less-than keeps the lower index on a tie; e.g. 1.005 is 0.005 from both
            // 1.000 (index 32) and 1.010 (index 33), and it returns 32.
            var index = 1;
            var minDiff = decimal.MaxValue;
            for (var i = 1; i < CompressionRatios.Length - 1; i++)
            {
                var diff = Math.Abs(CompressionRatios[i] - compressionRatio);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    index = i;
                }
            }

            return index;
        }

        public static decimal GetCompressionRatio(int tableIndex)
        {
            // There is no range check, so an index outside 0..127 throws IndexOutOfRangeException.
            return CompressionRatios[tableIndex];
        }
    }
}
