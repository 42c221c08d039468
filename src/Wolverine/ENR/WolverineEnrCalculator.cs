/*
 * Converts ENR properties and calibration data into the integer words of each ENR data type. The
 * constructor first derives TimeConstantDeltaValue from the FFT bin count and sample rate. It then
 * builds an EnrPropertiesInterpreter and runs its range checks, and only after that builds the
 * calibration interpreter, so an invalid property throws before any calibration is read.
 * Per-channel types pair active-channel lists element by element with EulearZip. The time-constant
 * type concatenates three 12-word blocks. Several results are scaled, rounded with StandardRound
 * and clipped to ranges such as 0..524287.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.ENR
{
    internal class WolverineEnrCalculator
    {
        public WolverineEnrCalculator(FftBins fftBins, PropertyGroup calibration, IEnumerable<decimal> gainAdjusts, PropertyGroup enrPropertyGroup)
        {
            // This must run before any time-constant word is built, because GetNewTimeConstantWord
            // reads the value on every call.
            SetTimeConstantDeltaValue(fftBins);
            EnrPropertiesInterpreter = new EnrPropertiesInterpreter(fftBins, enrPropertyGroup);
            EnrPropertiesInterpreter.ThrowIfChannelConfigurationIsInvalid();
            // Each check receives its lower and upper limit. The type 3 and type 6 formulas divide
            // by the SNR threshold and by the expansion transition ratio checked here.
            EnrPropertiesInterpreter.ThrowIfSnrThresholdsAreInvalid(4, 30);
            EnrPropertiesInterpreter.ThrowIfMaxAttenuationsAreInvalid(0, 30);
            EnrPropertiesInterpreter.ThrowIfLowNoiseLevelThresholdsAreInvalid(10, 72);
            EnrPropertiesInterpreter.ThrowIfSmoothingFactorsAreInvalid(1, 16);
            EnrPropertiesInterpreter.ThrowIfExpansionTransitionRatiosAreInvalid(0.2m, 1.0m);
            EnrPropertiesInterpreter.ThrowIfNoiseReductionRatiosAreInvalid(0.0m, 1.0m);
            EnrPropertiesInterpreter.ThrowIfUpperNoiseThresholdsAreInvalid(40, 102);
            CalibrationInterpreter = new CalibrationInterpreterScheme1(calibration, gainAdjusts, fftBins);
        }

        private double TimeConstantDeltaValue { get; set; }

        private EnrPropertiesInterpreter EnrPropertiesInterpreter { get; set; }
        private CalibrationInterpreterScheme1 CalibrationInterpreter { get; set; }

        private void SetTimeConstantDeltaValue(FftBins fftBins)
        {
            // Example: 32 bins at 16000 Hz gives 32 * 16000 / (16000 * 32) = 1.0.
            TimeConstantDeltaValue = fftBins.NumberOfBins * 16000.0 / ((double)fftBins.SampleRateHz * 32.0);
        }

        public IEnumerable<long> GetDataType0ValuesEnableAndChannelNumbers()
        {
            var numbers = new List<long>
            {
                GetEnableWord()
            };

            // When ENR is disabled, the list holds only the enable word 0. When ENR is enabled, it
            // holds 1 followed by the total, single-bin and multi-bin active channel counts.
            if (EnrPropertiesInterpreter.EnrIsEnabled)
            {
                numbers.Add(NumEnrChsWord());
                numbers.Add(NumSingleBinEnrChsWord());
                numbers.Add(NumMultipleBinEnrChs());
            }

            return numbers;
        }

        private long GetEnableWord()
        {
            return EnrPropertiesInterpreter.EnrIsEnabled ? 1 : 0L;
        }

        private long NumEnrChsWord()
        {
            return EnrPropertiesInterpreter.GetActiveChannels().Count();
        }

        private long NumSingleBinEnrChsWord()
        {
            return EnrPropertiesInterpreter.GetNumberOfActiveSingleBinChannels();
        }

        private long NumMultipleBinEnrChs()
        {
            return EnrPropertiesInterpreter.GetNumberOfActiveMultiBinChannels();
        }

        public IEnumerable<long> GetDataType1ValuesNumBinsInEnrChannels()
        {
            return EnrPropertiesInterpreter.GetActiveChannelBinWidths().Select(x => (long)x);
        }

        public IEnumerable<long> GetDataType2ValuesSnrThresholds()
        {
            // Each threshold is scaled by 4096 / 3.01 and rounded. A threshold of 6 gives 4096 * 6
            // / 3.01 = 8164.78, which rounds to 8165.
            return EnrPropertiesInterpreter.GetActiveChannelsSnrThresholds().Select(t => (long)CommonMath.StandardRound(4096.0 * (double)t / 3.01));
        }

        public IEnumerable<long> GetDataType3ValuesGainMultiplier()
        {
            var maxAttenuations = EnrPropertiesInterpreter.GetActiveChannelsMaxAttenuations();
            var snrThresholds = EnrPropertiesInterpreter.GetActiveChannelsSnrThresholds();
            // The value is computed in decimal, converted to double, rounded, and then clipped to
            // 0..524287. A max attenuation of 12 with an SNR threshold of 6 gives 524288 * 12 / 48
            // = 131072.
            return maxAttenuations.EulearZip(snrThresholds, (maxAttenuation, snrThreshold) => 
                (long)CommonMath.ClipToLimits(CommonMath.StandardRound((double)(524288.0M * maxAttenuation / (8.0M * snrThreshold))), 0, 524287));
        }

        public IEnumerable<long> GetDataType4LowNoiseLevelThresh()
        {
            return GetNoiseLevelThresholdsFor(EnrPropertyItemIds.NoiseThreshold_dBSPL);
        }

        private IEnumerable<long> GetNoiseLevelThresholdsFor(string noiseThresholdPropertyItemId)
        {
            var fftBinCalibrations = GetAverageInputCalsForActiveChannels();
            var thresholds = EnrPropertiesInterpreter.GetActiveChannelDecimalsFor(noiseThresholdPropertyItemId).Select(x => (double)x);
            // The channel's averaged input calibration is added to the threshold before the same
            // 4096 / 3.01 scaling. A threshold of 40 with a calibration of 5 gives 4096 * 45 /
            // 3.01 = 61235.88, which rounds to 61236.
            return thresholds.EulearZip(fftBinCalibrations, (threshold, cal) => (long)CommonMath.StandardRound(4096.0 * (threshold + cal) / 3.01));
        }

        private IEnumerable<double> GetAverageInputCalsForActiveChannels()
        {
            var startBins = EnrPropertiesInterpreter.GetActiveChannelStartBins();
            var widths = EnrPropertiesInterpreter.GetActiveChannelBinWidths();
            // Each active channel's calibration is averaged over its bins, starting at its start
            // bin and spanning its bin width. The resulting list therefore follows the same
            // active-channel order as the thresholds it is zipped with.
            return startBins.EulearZip(widths, (start, count) => (double)CalibrationInterpreter.GetAverageInputCalAndGainAdjustForFftBins(start, count));
        }

        public IEnumerable<long> GetDataType5TimeConstants()
        {
            // The result is built from three 12-word blocks in this order: fast, speech, then
            // noise time constants.
            return GetDataType5Block0FastTCs().Concat(
                GetDataType5Block1SpeechTCs()).Concat(
                    GetDataType5Block2NoiseTCs());
        }

        private IEnumerable<long> GetDataType5Block0FastTCs()
        {
            return new[] { -2.0, -3.0, -6.0 }.SelectMany(CreateNewAndOldTimeConstantWords).PadOrTruncate(12, 0L);
        }

        private IEnumerable<long> CreateNewAndOldTimeConstantWords(double generatorValue)
        {
            long newWord = GetNewTimeConstantWord(generatorValue, 1, 262143);
            // The old word is the complement of the new word against 524288 (2^19), so each pair
            // sums to 524288.
            long oldWord = 524288 - newWord;
            return new[] {newWord, oldWord};
        }

        private long GetNewTimeConstantWord(double generatorValue, int clipMin, int clipMax)
        {
            // The generator is a power-of-two exponent. With TimeConstantDeltaValue 1.0, generator
            // -2 gives 524288 * 0.25 = 131072, and the old word is 393216. With
            // TimeConstantDeltaValue 2.0, the same generator gives 262144, which is clipped to
            // 262143, so the old word becomes 262145.
            return CommonMath.StandardRound((double)CommonMath.ClipToLimits((decimal)(TimeConstantDeltaValue * 524288 * Math.Pow(2, generatorValue)), (decimal)clipMin, (decimal)clipMax));
        }

        private IEnumerable<long> GetDataType5Block1SpeechTCs()
        {
            var enrVersionNumber = EnrPropertiesInterpreter.GetEnrVersion();
            // The speech block layout follows the ENR version read from the properties. A version
            // outside the three handled cases throws instead of producing a block.
            switch (enrVersionNumber)
            {
                case EnrPropertyItemFactory.EnrVersion.Version1:
                    return GetDataType5Block1SpeechTCsVersion1();
                case EnrPropertyItemFactory.EnrVersion.Version2:
                    return GetDataType5Block1SpeechTCsVersion2();
                case EnrPropertyItemFactory.EnrVersion.Version3:
                    return GetDataType5Block1SpeechTCsVersion3();
                default:
                    throw new InvalidOperationException("Unknown ENR version when calculating speech time constants (" + enrVersionNumber + ")");
            }
        }

        private IEnumerable<long> GetDataType5Block1SpeechTCsVersion1()
        {
            // The four generators make eight words. Take(7) drops the final old word before the
            // block is sized to 12.
            return new[] { -2.0, -4.0, -4.0, -10.0 }.SelectMany(CreateNewAndOldTimeConstantWords).Take(7).PadOrTruncate(12, 0L);
        }

        private IEnumerable<long> GetDataType5Block1SpeechTCsVersion2()
        {
            // The smoothing factor is negated so that it becomes the power-of-two exponent.
            var speechAdaptiveTcWord = GetSpeechAdaptiveTcWord(-(double)EnrPropertiesInterpreter.GetSpeechAdaptiveSmoothingFactor());
            return GetDataType5Block1SpeechTCsVersion2Or3(speechAdaptiveTcWord);
        }

        private IEnumerable<long> GetDataType5Block1SpeechTCsVersion2Or3(long speechAdaptiveTcWord)
        {
            // The layout is the adaptive word, then the new and old words of the non-adaptive
            // factor, then filler up to 12 words.
            return new[] { speechAdaptiveTcWord }.Concat(CreateNewAndOldTimeConstantWords(-(double)EnrPropertiesInterpreter.GetSpeechNonAdaptiveSmoothingFactor())).PadOrTruncate(12, 0L);
        }

        private long GetSpeechAdaptiveTcWord(double generatorValue)
        {
            // This uses a narrower clip range, 4..8191, than the 1..262143 range used for the
            // paired new/old words.
            return GetNewTimeConstantWord(generatorValue, 4, 8191);
        }

        private IEnumerable<long> GetDataType5Block1SpeechTCsVersion3()
        {
            // Version 3 puts the fixed word 0x400 (1024) in this slot instead of a word derived
            // from the smoothing factor.
            const long speechAdaptiveTcWord = 0x400L;
            return GetDataType5Block1SpeechTCsVersion2Or3(speechAdaptiveTcWord);
        }

        private IEnumerable<long> GetDataType5Block2NoiseTCs()
        {
            var holdingTc = -(double)EnrPropertiesInterpreter.GetNoiseHoldSmoothingFactor();
            var fallingTc = -(double)EnrPropertiesInterpreter.GetNoiseFallingSmoothingFactor();
            var normalTc = -(double)EnrPropertiesInterpreter.GetNoiseNormalSmoothingFactor();
            // The hold, falling and normal noise factors each give a new/old pair, which makes six
            // words before sizing to 12.
            return new[] { holdingTc, fallingTc, normalTc }.SelectMany(CreateNewAndOldTimeConstantWords).PadOrTruncate(12, 0L);
        }

        public IEnumerable<long> GetDataType6LowNoiseGainFactors()
        {
            var maxAttenuations = EnrPropertiesInterpreter.GetActiveChannelsMaxAttenuations();
            var expansionTransitionRatios = EnrPropertiesInterpreter.GetActiveChannelsExpansionTransitionRatios();
            // A zero max attenuation gives 0 instead of dividing by zero. Otherwise, attenuation
            // 10 and ratio 0.5 give -1578106.88 * 0.5 / 80 = -9863.17, which rounds to -9863 and
            // is then clipped to -524288..0.
            return maxAttenuations.EulearZip(expansionTransitionRatios, (a, e) =>
                (long)CommonMath.ClipToLimits(
                    CommonMath.StandardRound(a == 0 ? 0.0 : -1578106.88 * (double)(1 - e) / (double)(16 * e * a)),
                    -524288, 0));
        }

        public IEnumerable<long> GetDataType7HighNoiseGainFactors()
        {
            var maxAttenuations = EnrPropertiesInterpreter.GetActiveChannelsMaxAttenuations();
            var noiseReductionRatios = EnrPropertiesInterpreter.GetActiveChannelsNoiseReductionRatios();
            // This uses the same zero-attenuation guard as type 6. Attenuation 10 and ratio 0.5
            // give 1578106.88 * 0.5 / 160 = 4931.58, which rounds to 4932 and is then clipped to
            // 0..524287.
            return maxAttenuations.EulearZip(noiseReductionRatios, (a, n) =>
                (long)CommonMath.ClipToLimits(
                    CommonMath.StandardRound(a == 0 ? 0.0 : 1578106.88 * (double)n / (16.0 * (double)a)),
                    0, 524287));
        }

        public IEnumerable<long> GetExtendedDataType0HighNoiseLevelThresh()
        {
            // For ENR version 1 this type is empty. Other versions reuse the low-threshold
            // calculation with the upper threshold property.
            return EnrPropertiesInterpreter.GetEnrVersion() == EnrPropertyItemFactory.EnrVersion.Version1 ?
                Enumerable.Empty<long>() : GetNoiseLevelThresholdsFor(EnrPropertyItemIds.UpperNoiseThreshold_dBSPL);
        }

        public IEnumerable<long> GetExtendedDataType1AdaptiveSpeechTimeConstants()
        {
            // The result has one word per active channel, each clipped to 4..8191 by
            // GetSpeechAdaptiveTcWord.
            return EnrPropertiesInterpreter.GetActiveChannelsSpeechAdaptiveSmoothingFactors()
                .Select(f => GetSpeechAdaptiveTcWord(-(double)f));
        }
    }
}
