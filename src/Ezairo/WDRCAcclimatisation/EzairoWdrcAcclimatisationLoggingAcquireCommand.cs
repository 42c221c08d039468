/*
 * Turns a three-word device read into acclimatisation settings. The caller takes the command id
 * and word count from this class, reads that many words, and passes them back to
 * GetAcquiredSettings. The logging period in seconds, fixed at construction, is the only state,
 * and only the adaption time decoding uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    /// <summary>
    /// Decodes the three acclimatisation words read from the device into enabled flag, adaption
    /// time and percent level.
    /// </summary>
    internal class EzairoWdrcAcclimatisationLoggingAcquireCommand
    {
        public EzairoWdrcAcclimatisationLoggingAcquireCommand(int loggingPeriodSeconds)
        {
            this.LoggingPeriodSeconds = loggingPeriodSeconds;
        }

        private int LoggingPeriodSeconds { get; set; }

        public int GetCommandId()
        {
            // Reads come from this id, while the submit command writes the same three words at
            // 0x8012A2.
            return 0x8002A2;
        }

        public int GetNumberOfWordsToAcquire()
        {
            return 0x3;
        }

        /// <summary>
        /// Needs at least three words; a shorter read throws on indexing.
        /// </summary>
        public AcquiredSettings GetAcquiredSettings(IEnumerable<Int64> acquiredData)
        {
            List<long> acquiredWords = acquiredData.ToList();
            return new AcquiredSettings(
                    this.DecodeWord0Enabled(acquiredWords[0]),
                    this.DecodeWord1AdaptionTime(acquiredWords[1]),
                    this.DecodeWord2CurrentPercentLevel(acquiredWords[2]));
        }

        private bool DecodeWord0Enabled(long value)
        {
            // Any nonzero word counts as enabled, not just 1.
            return (!(value == 0));
        }

        private int DecodeWord1AdaptionTime(long value)
        {
            // A zero word means the rate is zero, reported as int.MaxValue seconds instead of
            // dividing by zero.
            if (value == 0)
            {
                return int.MaxValue;
            }

            /// loggingPeriodSeconds/adaptionTimeSeconds = (word1/2^23);
            int adaptionTimeSeconds = (int)CommonMath.StandardRound(
                CommonMath.ClipToLimits(((decimal)0x800000 * this.LoggingPeriodSeconds) / value, 0m, (decimal)int.MaxValue), 0);
            // Example: a 3600 s period and a word of 4194304 give 2^23*3600/4194304 = 7200 s. A
            // negative word gives a negative ratio, which is clipped to 0.
            return adaptionTimeSeconds;
        }

        private int DecodeWord2CurrentPercentLevel(long value)
        {
            // Maps 0..0x7FFFFF onto 0..100 and clips values outside that range. For example,
            // 4194304 gives about 50.000006, which rounds to 50.
            int currentPercentLevel = (int)CommonMath.StandardRound(
                CommonMath.ClipToLimits(((decimal)value * 100) / 0x7FFFFF, 0m, 100m), 0);
            return currentPercentLevel;
        }

        /// <summary>
        /// Read-only after construction. The read action copies these three values onto the logging
        /// module properties.
        /// </summary>
        public class AcquiredSettings
        {
            public AcquiredSettings(bool enabled, int adaptionTimeSeconds, int currentPercentageLevel)
            {
                this.Enabled = enabled;
                this.AdaptionTimeSeconds = adaptionTimeSeconds;
                this.CurrentPercentageLevel = currentPercentageLevel;
            }

            public bool Enabled { get; private set; }

            public int AdaptionTimeSeconds { get; private set; }

            public int CurrentPercentageLevel { get; private set; }
        }
    }
}
