/*
 * Converts per-FFT-bin dB values into unrounded DSP words, and converts slew rates into rounded,
 * masked DSP words. Each value is scaled by 65536 and divided by a factor that depends on its
 * kind: 3.01 for magnitude words and 6.02 for gain words. The public Create... extension methods
 * turn their inputs into lists and return lazy Select sequences that call private per-bin formula
 * methods. The flat-cal variants add a per-bin offset to one scalar and reuse the same formulas.
 * Slew words divide a per-second rate by UpdateRate before scaling, and GetDspWord passes the
 * result to EzairoCommonMethods.RoundAndMaskDspWord.
 */
using System.Collections.Generic;

using System.Linq;

using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    internal static class EzairoCasCommonMethods
    {
        /// <summary>
        /// Output length follows valuesInFftBins_dBSPL, but the FFT gain term takes the count of
        /// outputCalInFftBins_dB as the bin count. So outputCal must have at least as many entries
        /// as the values, and unlike the gain methods no length check is made here. The returned
        /// sequence is deferred, so the formula runs, and any indexing error appears, only when it
        /// is enumerated.
        /// </summary>
        public static IEnumerable<decimal> CreateUnroundedDspOutputMagnitudeWords(this IEnumerable<decimal> valuesInFftBins_dBSPL, IEnumerable<decimal> outputCalInFftBins_dB)
        {
            // An input that is already an IList is used as it is rather than copied, so the lazy
            // result sees later changes to it; any other sequence is enumerated once here.
            IList<decimal> valuesInFftBinsList_dBSPL = valuesInFftBins_dBSPL as IList<decimal> ?? valuesInFftBins_dBSPL.ToList();
            IList<decimal> outputCalInFftBinsList_dB = outputCalInFftBins_dB as IList<decimal> ?? outputCalInFftBins_dB.ToList();
            int numberOfFftBins = outputCalInFftBinsList_dB.Count;

            return Enumerable.Range(0, valuesInFftBinsList_dBSPL.Count)
                .Select(i => GetUnroundedDspOutputMagnitudeWord(valuesInFftBinsList_dBSPL[i], outputCalInFftBinsList_dB[i], numberOfFftBins));
        }

        /// <summary>
        /// Subtracts the output calibration and EzairoConstants.PlatformSpecificOutputGain, adds
        /// the FFT gain for this bin count, then scales so that each 3.01 dB of the total becomes
        /// 65536. For example, a total of 3.01 gives 65536 and 6.02 gives 131072; the result is
        /// left unrounded.
        /// </summary>
        private static decimal GetUnroundedDspOutputMagnitudeWord(decimal value_dBSPL, decimal outputCal_dB, int numberOfFftBins)
        {
            return 65536 * (value_dBSPL - outputCal_dB - EzairoConstants.PlatformSpecificOutputGain + EzairoCommonMethods.GetFftGainFor(numberOfFftBins)) / 3.01m;
        }

        /// <summary>
        /// Produces one word per flat-cal offset. Each bin's target is the single
        /// outputMagnitude_dBSPL plus that bin's offset, all bins share one scalar output
        /// calibration, and the number of offsets also serves as the FFT bin count.
        /// </summary>
        public static IEnumerable<decimal> CreateUnroundedDspOutpuMagnitudeWithFlatCalWords(this IEnumerable<decimal> flatCalOffsetsInFftBins_dB, decimal outputMagnitude_dBSPL, decimal outputCal_dB)
        {
            IList<decimal> flatOffsetsInFftBinsList_dB = flatCalOffsetsInFftBins_dB as IList<decimal> ?? flatCalOffsetsInFftBins_dB.ToList();
            int numberOfFftBins = flatOffsetsInFftBinsList_dB.Count;

            return Enumerable.Range(0, numberOfFftBins)
                .Select(i => GetUnroundedDspOutputMagnitudeWithFlatCalWord(outputMagnitude_dBSPL, flatOffsetsInFftBinsList_dB[i], outputCal_dB, numberOfFftBins));
        }

        private static decimal GetUnroundedDspOutputMagnitudeWithFlatCalWord(decimal outputMagnitude_dBSPL, decimal flatCalOffset_dB, decimal outputCal_dB, int numberOfFftBins)
        {
            return GetUnroundedDspOutputMagnitudeWord(outputMagnitude_dBSPL + flatCalOffset_dB, outputCal_dB, numberOfFftBins);
        }

        /// <summary>
        /// The gain-adjust list must match the length of the flat-cal offsets. This is checked
        /// eagerly, before the lazy sequence is built, so a mismatch throws at call time rather
        /// than during enumeration. gain_dB, inputCal_dB and outputCal_dB are scalars shared by
        /// every bin.
        /// </summary>
        public static IEnumerable<decimal> CreateUnroundedDspGainWithFlatCalWords(this IEnumerable<decimal> flatCalOffsetsInFftBins_dB, decimal gain_dB, IEnumerable<decimal> gainAdjustsInFftBins_dB, decimal inputCal_dB, decimal outputCal_dB)
        {
            IList<decimal> flatGainOffsetsInFftBinsList_dB = flatCalOffsetsInFftBins_dB as IList<decimal> ?? flatCalOffsetsInFftBins_dB.ToList();
            IList<decimal> gainAdjustsInFftBinsList_dB = gainAdjustsInFftBins_dB as IList<decimal> ?? gainAdjustsInFftBins_dB.ToList();
            ExceptionMethods.ThrowInvalidOperationIfNotAllTheCorrectLength(
                new[] { "flatCalOffsetsInFftBins_dB", "gainAdjustsInFftBins_dB" },
                new[] { flatGainOffsetsInFftBinsList_dB, gainAdjustsInFftBinsList_dB },
                flatGainOffsetsInFftBinsList_dB.Count,
                "CreateUnroundedDspGainWithFlatCalWords: ");
            return Enumerable.Range(0, flatGainOffsetsInFftBinsList_dB.Count)
                .Select(i => GetUnroundedDspGainWithFlatCalWord(gain_dB, flatGainOffsetsInFftBinsList_dB[i], gainAdjustsInFftBinsList_dB[i], inputCal_dB, outputCal_dB));
        }

        /// <summary>
        /// All four per-bin lists must match the length of gainInFftBins_dB; the check runs
        /// immediately, and each output word combines the four values at the same index.
        /// </summary>
        public static IEnumerable<decimal> CreateUnroundedDspGainWords(this IEnumerable<decimal> gainInFftBins_dB, IEnumerable<decimal> gainAdjustsInFftBins_dB, IEnumerable<decimal> inputCalInFftBins_dB, IEnumerable<decimal> outputCalInFftBins_dB)
        {
            IList<decimal> gainInFftBinsList_dB = gainInFftBins_dB as IList<decimal> ?? gainInFftBins_dB.ToList();
            IList<decimal> gainAdjustsInFftBinsList_dB = gainAdjustsInFftBins_dB as IList<decimal> ?? gainAdjustsInFftBins_dB.ToList();
            IList<decimal> inputCalInFftBinsList_dB = inputCalInFftBins_dB as IList<decimal> ?? inputCalInFftBins_dB.ToList();
            IList<decimal> outputCalInFftBinsList_dB = outputCalInFftBins_dB as IList<decimal> ?? outputCalInFftBins_dB.ToList();    

            ExceptionMethods.ThrowInvalidOperationIfNotAllTheCorrectLength(
                new[] { "gainInFftBins_dB", "gainAdjustsInFftBins_dB", "inputCalInFftBins_dB", "outputCalInFftBins_dB" },
                new[] { gainInFftBinsList_dB, gainAdjustsInFftBinsList_dB, inputCalInFftBinsList_dB, outputCalInFftBinsList_dB },
                gainInFftBinsList_dB.Count,
                "CreateUnroundedDspGainWords: ");

            return
                Enumerable.Range(0, gainInFftBinsList_dB.Count)
                    .Select(i => GetUnroundedDspGainWord(gainInFftBinsList_dB[i], gainAdjustsInFftBinsList_dB[i], inputCalInFftBinsList_dB[i], outputCalInFftBinsList_dB[i]));

        }

        /// <summary>
        /// Adds the gain and its adjustment, subtracts both calibrations and the platform output
        /// gain, then scales so that 6.02 dB becomes 65536; for example, a net 12.04 dB gives
        /// 131072. Unlike the magnitude formula, no FFT gain term is added.
        /// </summary>
        private static decimal GetUnroundedDspGainWord(decimal gain_dB, decimal gainAdjust_dB, decimal inputCal_dB, decimal outputCal_dB)
        {
            return 65536 * (gain_dB + gainAdjust_dB - inputCal_dB - outputCal_dB - EzairoConstants.PlatformSpecificOutputGain) / 6.02m;
        }

        private static decimal GetUnroundedDspGainWithFlatCalWord(decimal gain_dB, decimal flatCalOffset, decimal gainAdjust_dB, decimal inputCal_dB, decimal outputCal_dB)
        {
            return GetUnroundedDspGainWord(gain_dB + flatCalOffset, gainAdjust_dB, inputCal_dB, outputCal_dB);
        }

        /// <summary>
        /// Each delta is scaled on its own by 65536 over the caller's factor; the sequence is
        /// deferred, and a zero factor throws DivideByZeroException when it is enumerated.
        /// </summary>
        public static IEnumerable<decimal> CreateUnroundedDspDeltaWords(this IEnumerable<decimal> deltasInFftBins_dB, decimal logBase2ConversionFactor)
        {
            return deltasInFftBins_dB.Select(delta => GetUnroundedDspDeltaWord(delta, logBase2ConversionFactor));
        }

        private static decimal GetUnroundedDspDeltaWord(decimal delta_dB, decimal logBase2ConversionFactor)
        {
            return 65536 * delta_dB / logBase2ConversionFactor;
        }

        /// <summary>
        /// Turns a per-second slew into a per-update step, then into a gain-scaled word. For
        /// example, 100 dB/s at 16000 Hz gives an update rate of 125, a step of 0.8 dB, and 0.8 ×
        /// 65536 / 6.02 ≈ 8709.1 before rounding and masking.
        /// </summary>
        public static long GetGainSlewDspWord(decimal slewRate_dB_per_s, decimal sampleRateHz)
        {
            return GetGainScaledDspWord(GetUnscaledSlew(slewRate_dB_per_s, sampleRateHz));
        }

        private static decimal GetUnscaledSlew(decimal slew_dB, decimal sampleRateHz)
        {
            return slew_dB / UpdateRate(sampleRateHz);
        }

        private static long GetGainScaledDspWord(decimal unscaledValue)
        {
            return GetDspWord(unscaledValue, 6.02m);
        }

        /// <summary>
        /// Same scaling as the gain word but divided by 3.01 instead of 6.02, so the same dB value
        /// gives a word twice as large.
        /// </summary>
        public static long GetOutputMagnitudeScaledDspWord(decimal unscaledValue)
        {
            return GetDspWord(unscaledValue, 3.01m);
        }

        /// <summary>
        /// This is the only path in the class that rounds and masks; the values returned by the
        /// Create... methods never pass through it.
        /// </summary>
        private static long GetDspWord(decimal decimalValue, decimal logBase2ConversionFactor)
        {
            return EzairoCommonMethods.RoundAndMaskDspWord(decimalValue * 65536 / logBase2ConversionFactor);
        }

        /// <summary>
        /// Scales the base slew by 100 / (100 − percentile) before converting it per update; for
        /// example, percentile 90 and 10 dB/s gives 100 dB/s. A percentile of exactly 100 divides
        /// by zero.
        /// </summary>
        public static long GetOutputMagnitudeSlewUpDspWord(decimal percentile, decimal slewRate_dB_per_s, decimal sampleRateHz)
        {
            return GetOutputMagnitudeSlewDspWord(GetOutputMagnitudeSlewUp(percentile, slewRate_dB_per_s), sampleRateHz);
        }

        /// <summary>
        /// Scales the base slew by 100 / percentile; for example, percentile 90 and 10 dB/s gives
        /// about 11.11 dB/s. At percentile 50 the up and down rates are both double the base. A
        /// percentile of 0 divides by zero.
        /// </summary>
        public static long GetOutputMagnitudeSlewDownDspWord(decimal percentile, decimal slewRate_dB_per_s, decimal sampleRateHz)
        {
            return GetOutputMagnitudeSlewDspWord(GetOutputMagnitudeSlewDown(percentile, slewRate_dB_per_s), sampleRateHz);
        }

        private static long GetOutputMagnitudeSlewDspWord(decimal slew_dB, decimal sampleRateHz)
        {
            return GetOutputMagnitudeScaledDspWord(GetUnscaledSlew(slew_dB, sampleRateHz));
        }

        private static decimal GetOutputMagnitudeSlewUp(decimal percentile, decimal slewRate_dB_per_s)
        {
            return slewRate_dB_per_s * 100 / (100 - percentile);
        }

        private static decimal GetOutputMagnitudeSlewDown(decimal percentile, decimal slewRate_dB_per_s)
        {
            return slewRate_dB_per_s * 100 / percentile;
        }

        /// <summary>
        /// Counts one update per 128 samples; for example, 16000 Hz gives 125. Every slew here is
        /// divided by this to become a per-update step.
        /// </summary>
        public static decimal UpdateRate(decimal sampleRateHz)
        {
            return sampleRateHz / 128;
        }
        
    }
}
