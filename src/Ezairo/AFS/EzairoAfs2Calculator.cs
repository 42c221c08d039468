/*
 * Extends the version 1 AFS calculator with a phase change threshold and a detection time counted
 * in FFT windows. Validation runs the base checks first and then range-checks the two new inputs.
 * Submit words are built by letting the base class add its words first and then appending these
 * two as words 5 and 6, each passed through unchanged.
 */
using System.Collections.Generic;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.AFS
{
    internal class EzairoAfs2Calculator : EzairoAfs1Calculator
    {
        public EzairoAfs2Calculator(
            int numFftBins,
            decimal sampleRate,
            bool enabled,
            int lowFrequency,
            int highFrequency,
            int suppressionTimeSeconds,
            int notchMode,
            int phaseChangeThreshold,
            int detectionTimeFftWindows) : base(numFftBins, sampleRate, enabled, lowFrequency, highFrequency, suppressionTimeSeconds, notchMode)
        {
            PhaseChangeThreshold = phaseChangeThreshold;
            DetectionTimeFftWindows = detectionTimeFftWindows;
        }

        private int PhaseChangeThreshold { get; set; }
        private int DetectionTimeFftWindows { get; set; }

        protected override void DoValidate()
        {
            base.DoValidate();
            // Bounds are 0 and (1 << 23) - 1 = 8,388,607, a range that the 24-bit mask in the
            // record data also holds without loss.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "PhaseChangeThreshold",
                string .Empty,
                PhaseChangeThreshold,
                0,
                (1 << 23) - 1);
            // Detection time is bounded by 1 and 100 FFT windows.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "DetectionTimeFftWindows",
                string.Empty,
                DetectionTimeFftWindows,
                1,
                100);
        }

        protected override void AddSubmitWords(List<long> submitWords)
        {
            // Base words are added first so the two new words land after them, word 5 and then
            // word 6.
            base.AddSubmitWords(submitWords);
            submitWords.Add(GetWord5PhaseChangeThreshold());
            submitWords.Add(GetWord6DetectionTimeFftWindows());
        }

        private long GetWord5PhaseChangeThreshold()
        {
            return PhaseChangeThreshold;
        }

        private long GetWord6DetectionTimeFftWindows()
        {
            return DetectionTimeFftWindows;
        }
    }
}
