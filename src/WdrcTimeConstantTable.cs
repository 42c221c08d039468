/*
 * Converts a time constant in milliseconds to the index of the nearest entry in a fixed ascending
 * 128-entry table, and converts an index back to its value.
 */
using System;

namespace TorreVik.Eulear.EulearApi
{
    internal static class WdrcTimeConstantTable
    {
        // Transducer will set the time constant to the index of the value with the closest value in this table
        public static readonly decimal[] TimeConstants = new decimal[]
            {
                0, 1, 2, 3, 4, 5, 6, 7, 8, 9,
    		    10, 11, 12, 13, 14, 15, 16, 17, 18, 19,
    		    20, 22, 24, 26, 28, 30, 32, 34, 36, 38,
    		    40, 42, 44, 46, 48, 50, 55, 60, 65, 70,
    		    75, 80, 85, 90, 95, 100, 110, 120, 130, 140,
    		    150, 160, 170, 180, 190, 200, 220, 240, 260, 280,
    		    300, 320, 340, 360, 380, 400, 420, 440, 460, 480,
    		    500, 550, 600, 650, 700, 750, 800, 850, 900, 950,
    		    1000, 1100, 1200, 1300, 1400, 1500, 1600, 1700, 1800, 1900,
    		    2000, 2200, 2400, 2600, 2800, 3000, 3200, 3400, 3600, 3800,
    		    4000, 4200, 4400, 4600, 4800, 5000, 5500, 6000, 6500, 7000,
    		    7500, 8000, 8500, 9000, 9500, 10000, 11000, 12000, 13000, 14000,
    		    15000, 16000, 17000, 18000, 19000, 20000, 22000, 24000
            };

        public static int GetTableIndex(decimal timeConstant_ms)
        {
            // A linear scan over every entry keeps the smallest absolute difference, and strict
            // less-than sends ties to the lower index; e.g. 21 is 1 from both 20 (index 20) and 22
            // (index 21) and returns 20. Values above 24000 map to 127 and negative values map to
            // 0.
            var index = 0;
            var minDiff = decimal.MaxValue;
            for (var i = 0; i < TimeConstants.Length; i++)
            {
                var diff = Math.Abs(TimeConstants[i] - timeConstant_ms);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    index = i;
                }
            }

            return index;
        }

        public static decimal GetTimeConstant(int tableIndex)
        {
            // There is no range check, so an index outside 0..127 throws IndexOutOfRangeException.
            return TimeConstants[tableIndex];
        }
    }
}
