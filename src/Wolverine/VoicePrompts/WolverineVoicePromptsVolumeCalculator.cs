/*
 * Converts between voice-prompt volume in dB and the integer amplitude stored in word 2 of the
 * prompt header, with one subclass per module version.
 */
using System;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal abstract class WolverineVoicePromptsVolumeCalculator
    {
        public abstract int VolumeToDspFormat(decimal volume);
        public abstract decimal VolumeFromDspFormat(int dspVolume);
    }

    internal class WolverineVoicePromptsVolumeCalculator1 : WolverineVoicePromptsVolumeCalculator
    {
        /// <summary>
        /// 0 dB maps to 524288 (2^19), and the result is capped at 524287 to stay below 2^19. For
        /// example, -10 dB gives 10^(-0.5) × 524288 ≈ 165794.4, which rounds to 165794.
        /// </summary>
        public override int VolumeToDspFormat(decimal volume)
        {
            return Math.Min(CommonMath.StandardRound(Math.Pow(10, (double)volume / 20) * 524288), 524287);
        }

        public override decimal VolumeFromDspFormat(int dspVolume)
        {
            // The result is rounded to whole dB, so fractional settings do not round-trip. 524287
            // reads back as 0 dB.
            return (decimal)CommonMath.StandardRound(Math.Log10(dspVolume / 524288.0) * 20);
        }
    }

    internal class WolverineVoicePromptsVolumeCalculator2 : WolverineVoicePromptsVolumeCalculator
    {
        private const int VolumeOffsetdB = 3;

        /// <summary>
        /// The scale is shifted by 21 dB in total (the 3 dB offset plus 18). So 21 dB maps to
        /// 524288, capped to 524287, and -10 dB is stored as the first calculator stores -31 dB.
        /// </summary>
        public override int VolumeToDspFormat(decimal volume)
        {
            var offsetVolume = volume - VolumeOffsetdB;
            return Math.Min(CommonMath.StandardRound(Math.Pow(10, (double)(offsetVolume - 18) / 20) * 524288), 524287);
        }

        public override decimal VolumeFromDspFormat(int dspVolume)
        {
            // Inverse of the above: 18 and the 3 dB offset are added back after rounding, so
            // 524287 reads back as 21 dB.
            return (decimal)(CommonMath.StandardRound(Math.Log10(dspVolume / 524288.0) * 20 + 18) + VolumeOffsetdB);
        }
    }
}
