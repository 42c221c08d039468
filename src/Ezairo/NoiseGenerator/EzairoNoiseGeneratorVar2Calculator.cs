/*
 * Turns noise generator settings and calibration data into the variant 2 submit command. The
 * constructor only stores values. Validate range-checks the level and the ten unscaled taps and
 * throws on the first value out of range; GetSubmitCommandData does not call it. When enabled, the
 * payload is one flag word followed by two six-word tap groups, and the first group's b taps are
 * multiplied by a gain derived from InputCal, GainAdjust and Level. When disabled, it is thirteen
 * zero words under the same command id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.NoiseGenerator
{
    internal class EzairoNoiseGeneratorVar2Calculator
    {
        private const int EzairoNoiseGenVar2SubmitCommandId = 0x800172;

        public EzairoNoiseGeneratorVar2Calculator(
            IEnumerable<int> inputCal, IEnumerable<int> gainAdjust, bool enabled, bool externalAudioMuted, int level,
            decimal filterTap1B0, decimal filterTap1B1, decimal filterTap1B2, decimal filterTap1A1, decimal filterTap1A2,
            decimal filterTap2B0, decimal filterTap2B1, decimal filterTap2B2, decimal filterTap2A1, decimal filterTap2A2)
        {
            InputCal = inputCal;
            GainAdjust = gainAdjust;
            Enabled = enabled;
            ExternalAudioMuted = externalAudioMuted;
            Level = level;
            FilterTap1B0 = filterTap1B0;
            FilterTap1B1 = filterTap1B1;
            FilterTap1B2 = filterTap1B2;
            FilterTap1A1 = filterTap1A1;
            FilterTap1A2 = filterTap1A2;
            FilterTap2B0 = filterTap2B0;
            FilterTap2B1 = filterTap2B1;
            FilterTap2B2 = filterTap2B2;
            FilterTap2A1 = filterTap2A1;
            FilterTap2A2 = filterTap2A2;
        }

        /// <summary>
        /// Read only by GetScale, which indexes GainAdjust with the same indices as the first three
        /// quarters of InputCal, so GainAdjust needs at least that many entries.
        /// </summary>
        private IEnumerable<int> InputCal { set; get; }
        private IEnumerable<int> GainAdjust { set; get; }

        private bool Enabled { get; set; }
        private bool ExternalAudioMuted { get; set; }
        private int Level { get; set; }
        private decimal FilterTap1B0 { get; set; }
        private decimal FilterTap1B1 { get; set; }
        private decimal FilterTap1B2 { get; set; }
        private decimal FilterTap1A1 { get; set; }
        private decimal FilterTap1A2 { get; set; }
        private decimal FilterTap2B0 { get; set; }
        private decimal FilterTap2B1 { get; set; }
        private decimal FilterTap2B2 { get; set; }
        private decimal FilterTap2A1 { get; set; }
        private decimal FilterTap2A2 { get; set; }

        public void Validate()
        {
            // Level is held to 0 to 80 dBSPL by the helper and each tap to -2.0 up to just under
            // 2.0. These checks see the raw taps, before GetSubmitCommandData applies any scale.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator Level", "dBSPL", Level, decimal.Zero, 80);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap b0", string.Empty, FilterTap1B0, -2.0m, 1.99999999999999m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap b1", string.Empty, FilterTap1B1, -2.0m, 1.99999999999999m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap b2", string.Empty, FilterTap1B2, -2.0m, 1.99999999999999m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap a1", string.Empty, FilterTap1A1, -2.0m, 1.99999999999999m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap a2", string.Empty, FilterTap1A2, -2.0m, 1.99999999999999m);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap2 b0", string.Empty, FilterTap2B0, -2.0m, 1.99999999999999m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap2 b1", string.Empty, FilterTap2B1, -2.0m, 1.99999999999999m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap2 b2", string.Empty, FilterTap2B2, -2.0m, 1.99999999999999m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap2 a1", string.Empty, FilterTap2A1, -2.0m, 1.99999999999999m);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(
                "NoiseGenerator FilterTap2 a2", string.Empty, FilterTap2A2, -2.0m, 1.99999999999999m);
        }

        public CommandData GetSubmitCommandData()
        {
            if (Enabled)
            {
                var scale = GetScale();

                var dspWords = new List<long> {GetEnabledWord()};
                dspWords.AddRange(
                    GetFilterTapsWords(FilterTap1B0, FilterTap1B1, FilterTap1B2, FilterTap1A1, FilterTap1A2, scale));
                // Passing 1.0 here means only the first filter's b taps carry the calibrated gain.
                dspWords.AddRange(
                    GetFilterTapsWords(FilterTap2B0, FilterTap2B1, FilterTap2B2, FilterTap2A1, FilterTap2A2, 1.0m));

                return new CommandData(EzairoNoiseGenVar2SubmitCommandId, dspWords);
            }
            // 13 equals the enabled payload's length, one flag word plus six words per tap group,
            // so both branches send the same number of words.
            return new CommandData(EzairoNoiseGenVar2SubmitCommandId, new long[13]);
        }

        /// <summary>
        /// Averages inputCal[i] - gainAdjust[i] over the first Count * 3 / 4 entries, using integer
        /// division, so 8 entries give 6. It then converts Level + 4.8 + that average from dB to a
        /// linear factor. Example: InputCal [10,10,10,10] and GainAdjust [4,4,4,4] give maxCount 3,
        /// sum 18 and dB 6; with Level 45 the exponent is 55.8 / 20 = 2.79, so the scale is about
        /// 616.6.
        /// </summary>
        private decimal GetScale()
        {
            const double magicNumber = 4.8;

            var inputCal = InputCal.ToList();
            var gainAdjust = GainAdjust.ToList();
            var maxCount = inputCal.Count * 3 / 4;
            var sum = 0;
            for (var i = 0; i < maxCount; i++)
            {
                sum += inputCal[i] - gainAdjust[i];
            }
            // With fewer than two InputCal entries maxCount is 0, 0 / 0.0 is NaN, and casting the
            // NaN from Math.Pow to decimal throws OverflowException.
            var dB = sum / (double) maxCount;

            return (decimal) Math.Pow(10, (Level + magicNumber + dB) / 20);
        }

        private long GetEnabledWord()
        {
            const int enabledMask = 1;
            const int externalAudioMutedMask = 1 << 1;

            var enabledVal = Enabled ? enabledMask : 0;
            var mutedVal = ExternalAudioMuted ? externalAudioMutedMask : 0;

            // Bit 0 carries Enabled and bit 1 ExternalAudioMuted; this runs only on the enabled
            // path, so the word is 1 or 3.
            return enabledVal | mutedVal;
        }

        /// <summary>
        /// Only b0, b1 and b2 are scaled, while a1 and a2 pass through unchanged. Each group ends
        /// with a constant 0xffffff word, giving six words per group.
        /// </summary>
        private IEnumerable<long> GetFilterTapsWords(
            decimal b0, decimal b1, decimal b2, decimal a1, decimal a2, decimal scale)
        {
            return new List<long>
            {
                FilterTapToDspFormat(b0 * scale),
                FilterTapToDspFormat(b1 * scale),
                FilterTapToDspFormat(b2 * scale),
                FilterTapToDspFormat(a1),
                FilterTapToDspFormat(a2),
                0xffffff
            };
        }

        private static long FilterTapToDspFormat(decimal filterTapValue)
        {
            // Multiplies by 4194304 (2^22), rounds to an integer and keeps the low 24 bits of the
            // two's-complement value. Example: 0.5 becomes 2097152 (0x200000), and -1.0 becomes
            // -4194304, which masks to 0xC00000. A scaled b tap whose product needs more than 24
            // bits keeps only its low bits.
            return (long) CommonMath.StandardRound(filterTapValue * 4194304m, 0) & 0xffffff;
        }
    }
}
