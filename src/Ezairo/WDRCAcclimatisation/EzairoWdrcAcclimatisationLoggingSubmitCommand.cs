/*
 * Encodes the acclimatisation logging settings into one three-word block for command 0x8012A2.
 * Validate range-checks the adaption time and percent level, but GetSubmitCommandData does not
 * call it, so callers must validate first. The words are, in order, the enabled flag, a
 * period-to-adaption-time ratio and the scaled percent level.
 */
using System;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.WDRCAcclimatisation
{
    internal class EzairoWdrcAcclimatisationLoggingSubmitCommand
    {
        public EzairoWdrcAcclimatisationLoggingSubmitCommand(bool enabled, int loggingPeriodSeconds, int adaptionTimeSeconds, int currentPercentLevel)
        {
            this.Enabled = enabled;
            this.LoggingPeriodSeconds = loggingPeriodSeconds;
            this.AdaptionTimeSeconds = adaptionTimeSeconds;
            this.CurrentPercentLevel = currentPercentLevel;
        }

        private bool Enabled { get; set; }

        private int LoggingPeriodSeconds { get; set; }

        private int AdaptionTimeSeconds { get; set; }

        private int CurrentPercentLevel { get; set; }

        public void Validate()
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "WDRC Acclimatisation Logging Adaption Time",
                "s",
                this.AdaptionTimeSeconds,
                0,
                int.MaxValue);
            // The percent level must be within 0 to 0x64 (100). This keeps the int product in
            // GetWord2CurrentPercentLevel below int.MaxValue.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "WDRC Acclimatisation Logging Current Percent level",
                string.Empty,
                this.CurrentPercentLevel,
                0,
                0x64);
        }

        public CommandData GetSubmitCommandData()
        {
            Int64[] words = new Int64[]
            {
                this.GetWord0Enabled(),
                this.GetWord1AdaptionTime(),
                this.GetWord2CurrentPercentLevel()
            };
            return new CommandData(0x8012A2, words);
        }

        private Int64 GetWord0Enabled()
        {
            return (this.Enabled) ? 1 : 0;
        }

        private Int64 GetWord1AdaptionTime()
        {
            // A zero adaption time would divide by zero, so it maps straight to the maximum word,
            // 8388607 (2^23 − 1).
            if (this.AdaptionTimeSeconds == 0)
            {
                return 8388607;
            }

            // Computes 2^23 × period ÷ adaption time, rounded and clipped to 0..8388607. For
            // example, period 60 s and adaption 600 s give 838860.8, which rounds to 838861. Any
            // period at or above the adaption time clips to 8388607.
            return (long)CommonMath.ClipToLimits(CommonMath.StandardRound(((decimal)0x800000 * LoggingPeriodSeconds) / ((decimal)AdaptionTimeSeconds), 0), 0, 8388607);
        }

        private Int64 GetWord2CurrentPercentLevel()
        {
            // Scales 0..100 onto 0..8388607. For example, 25 gives 2097151.75, which rounds to
            // 2097152.
            long currentPercentLevelAsWord = (long)CommonMath.StandardRound((8388607 * CurrentPercentLevel) / 100m, 0);
            return currentPercentLevelAsWord;
        }
    }
}
