/*
 * Turns noise-reduction settings into an ordered list of numbered sub-commands, each a command
 * code with a sequence of fixed-point data words. The constructor only stores the per-bin
 * calibration arrays, the per-channel parameter arrays and the scalar factors. Validate checks
 * their ranges and that the channel arrays share one length. GetSubmitSubCommands always emits
 * sub-command 0 and emits 1 to 9 only when enabled, and many of those pack 12-bit values into
 * 24-bit words. The calculations index the channel arrays in parallel by channel number, so they
 * rely on the equal lengths that Validate checks.
 */
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.ENR
{
    class EzairoEnr3Calculator
    {
        /// <summary>
        /// Arrays are stored by reference, not copied, so later changes by the caller to any of
        /// them show up in the next calculation; inputCal and gainAdjust are indexed by bin and
        /// reduced to one value per channel only in sub-commands 4 and 5.
        /// </summary>
        public EzairoEnr3Calculator(int numFftBins, decimal samplingRate, int[] inputCal, int[] gainAdjust, bool enabled, int noiseFallingSmoothingFactor, int noiseHoldSmoothingFactor,
            int noiseNormalSmoothingFactor, int speechNonAdaptiveSmoothingFactor, int[] startBins, int[] maxAttenuations, int[] snrThresholds, int[] noiseThresholds,
            int[] upperNoiseThresholds, decimal[] expansionTransitionRatios, decimal[] noiseReductionRatios, int[] speechAdaptiveSmoothingFactors)
        {
            NumFftBins = numFftBins;
            SamplingRate = samplingRate;
            InputCal = inputCal;
            GainAdjust = gainAdjust;
            Enabled = enabled;
            NoiseFallingSmoothingFactor = noiseFallingSmoothingFactor;
            NoiseHoldSmoothingFactor = noiseHoldSmoothingFactor;
            NoiseNormalSmoothingFactor = noiseNormalSmoothingFactor;
            SpeechNonAdaptiveSmoothingFactor = speechNonAdaptiveSmoothingFactor;
            StartBins = startBins;
            MaxAttenuations = maxAttenuations;
            SnrThresholds = snrThresholds;
            NoiseThresholds = noiseThresholds;
            UpperNoiseThresholds = upperNoiseThresholds;
            ExpansionTransitionRatios = expansionTransitionRatios;
            NoiseReductionRatios = noiseReductionRatios;
            SpeechAdaptiveSmoothingFactors = speechAdaptiveSmoothingFactors;
        }

        private int NumFftBins { get; set; }
        private decimal SamplingRate { get; set; }
        /// <summary>
        /// Indexed by FFT bin, not by channel, unlike the channel arrays from StartBins onward.
        /// </summary>
        private int[] InputCal { get; set; }
        private int[] GainAdjust { get; set; }

        private bool Enabled { get; set; }
        private int NoiseFallingSmoothingFactor { get; set; }
        private int NoiseHoldSmoothingFactor { get; set; }
        private int NoiseNormalSmoothingFactor { get; set; }
        private int SpeechNonAdaptiveSmoothingFactor { get; set; }
        /// <summary>
        /// Its length is the channel count that every other channel array must match.
        /// </summary>
        private int[] StartBins { get; set; }
        private int[] MaxAttenuations { get; set; }
        private int[] SnrThresholds { get; set; }
        private int[] NoiseThresholds { get; set; }
        private int[] UpperNoiseThresholds { get; set; }
        private decimal[] ExpansionTransitionRatios { get; set; }
        private decimal[] NoiseReductionRatios { get; set; }
        private int[] SpeechAdaptiveSmoothingFactors { get; set; }

        public void Validate()
        {
            // Each smoothing factor becomes the exponent in 2^-factor inside
            // CalculateTimeConstantWord, so this range bounds how small a time-constant word can
            // get.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("NoiseFallingSmoothingFactor", string.Empty, NoiseFallingSmoothingFactor, 1, 16);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("NoiseHoldSmoothingFactor", string.Empty, NoiseHoldSmoothingFactor, 1, 16);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("NoiseNormalSmoothingFactor", string.Empty, NoiseNormalSmoothingFactor, 1, 16);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("SpeechNonAdaptiveSmoothingFactor", string.Empty, SpeechNonAdaptiveSmoothingFactor, 1, 16);

            // Runs before the loop below because that loop reads UpperNoiseThresholds at every
            // index of NoiseThresholds.
            ValidateSameLengthForChannelParams();

            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(MaxAttenuations, 0, 30, "dB", "MaxAttenuations");
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(SnrThresholds, 4, 30, "dB", "SNRThresholds");
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(NoiseThresholds, 10, 72, "dBSPL", "NoiseThresholds");
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(UpperNoiseThresholds, 40, 102, "dBSPL", "UpperNoiseThresholds");
            // Equal values pass, and only a lower threshold above its upper one in the same
            // channel throws.
            for (var i = 0; i < NoiseThresholds.Length; i++)
            {
                if (NoiseThresholds[i] > UpperNoiseThresholds[i])
                {
                    throw new InvalidOperationException("UpperNoiseThreshold: " + UpperNoiseThresholds[i] + ", NoiseThreshold: " + NoiseThresholds[i] + ", in channel: " + i +
                                                        ". UpperNoiseThreshold must be greater than or equal to NoiseThreshold within a channel.");
                }
            }
            // The lower bound keeps 1 / ratio in sub-command 7 finite and at most 5, and a ratio
            // of 1 gives a factor of 0.
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(ExpansionTransitionRatios, 0.20M, 1, string.Empty, "ExpansionTransitionRatios");
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(NoiseReductionRatios, 0.0M, 1.0M, "dB Per dBSPL", "NoiseReductionRatios");
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(SpeechAdaptiveSmoothingFactors, 1, 16, string.Empty, "SpeechAdaptiveSmoothingFactors");
        }

        private void ValidateSameLengthForChannelParams()
        {
            var length = StartBins.Length;
            // Each comparison becomes a 0 or 1 flag, and the flags are combined with a bitwise
            // AND, so any one mismatch against StartBins gives 0; every array's Length is read, so
            // a null array throws NullReferenceException here.
            if ((1 & (length == MaxAttenuations.Length ? 1 : 0) & (length == SnrThresholds.Length ? 1 : 0) &
                (length == NoiseThresholds.Length ? 1 : 0) & (length == UpperNoiseThresholds.Length ? 1 : 0) &
                (length == ExpansionTransitionRatios.Length ? 1 : 0) & (length == NoiseReductionRatios.Length ? 1 : 0) &
                (length == SpeechAdaptiveSmoothingFactors.Length ? 1 : 0)) == 0)
            {
                throw new InvalidOperationException("Inconsistent lengths for ENR channel data");
            }

            // Checked separately because all-empty arrays pass the equal-length test above.
            if (length < 1)
            {
                throw new InvalidOperationException("Invalid number of ENR channels. Must have at least 1 channel");
            }
        }

        /// <summary>
        /// Pairs a command code with its data words, and both are fixed once constructed.
        /// </summary>
        public class EnrSubmitSubCommand
        {
            public EnrSubmitSubCommand(int command, IEnumerable<long> data)
            {
                Command = command;
                Data = data;
            }

            public int Command { get; private set; }
            public IEnumerable<long> Data { get; private set; }
        }

        public IEnumerable<EnrSubmitSubCommand> GetSubmitSubCommands()
        {
            // Sub-command 0 goes first and carries the enabled flag, so when disabled it is the
            // only one returned.
            var subCommands = new List<EnrSubmitSubCommand> { CalcSubCommand0BaseConfig() };
            if (Enabled)
            {
                subCommands.Add(CalcSubCommand1BinsInEnrChannels());
                subCommands.Add(CalcSubCommand2SnrThresholds());
                subCommands.Add(CalcSubCommand3GainMultipliers());
                subCommands.Add(CalcSubCommand4LowLevelNoiseThresholds());
                subCommands.Add(CalcSubCommand5HighLevelNoiseThresholds());
                subCommands.Add(CalcSubCommand6TimeConstants());
                subCommands.Add(CalcSubCommand7LowNoiseGainFactors());
                subCommands.Add(CalcSubCommand8HighNoiseGainFactors());
                subCommands.Add(CalcSubCommand9SpeechBaseTimeConstants());
            }

            return subCommands;
        }

        /// <summary>
        /// One packer factory shared by every instance, and each PackValues call asks it for a
        /// fresh packer.
        /// </summary>
        private static readonly VariableBitValuePackerFactory bitPackerFactory = VariableBitValuePackerFactory.LegacyInstance;

        private EnrSubmitSubCommand CalcSubCommand0BaseConfig()
        {
            var channelInterpreter = new ChannelStartBinsInterpreter(NumFftBins, StartBins);
            // Four words in order: enabled as 1 or 0, the total channel count, then the single-bin
            // and multi-bin channel counts.
            var subCommandData = new long[] { Enabled ? 1 : 0, channelInterpreter.NumberOfChannels, channelInterpreter.NumberOfSingleBinChannels, channelInterpreter.NumberOfMultiBinChannels };
            return new EnrSubmitSubCommand(0x8000C2, subCommandData);
        }

        private EnrSubmitSubCommand CalcSubCommand1BinsInEnrChannels()
        {
            var channelInterpreter = new ChannelStartBinsInterpreter(NumFftBins, StartBins);
            // Each channel's bin count is packed into 6 bits.
            var values = PackValues(channelInterpreter.NumberOfBinsPerChannel, 6, bitPackerFactory);
            return new EnrSubmitSubCommand(0x8010C2, values);
        }

        private EnrSubmitSubCommand CalcSubCommand2SnrThresholds()
        {
            // SNR dB is scaled by 65536 / 3.01 and then cut to its upper 12 bits; for example, 10
            // gives 655360 / 3.01 ≈ 217727.6, rounded to about 217728, and 217728 >> 12 = 53.
            var values = PackValues(ValuesShiftedRightBy12Bits(SnrThresholds.Select(snrThreshold => (int)CommonMath.StandardRound(65536.0M * snrThreshold / 3.01M))), 12, bitPackerFactory);
            return new EnrSubmitSubCommand(0x8020C2, values);
        }

        private EnrSubmitSubCommand CalcSubCommand3GainMultipliers()
        {
            var gainMultipliers = new List<int>();
            for (var i = 0; i < MaxAttenuations.Length; i++)
            {
                // The ratio of attenuation to SNR threshold is scaled by 2^20 and clipped to
                // 0..0x7FFFFF; for example, 20 / 10 gives 2097152, which shifts to 512, and even
                // 30 / 4 = 7864320 stays under the clip. Validate's lower bound of 4 keeps the
                // divisor nonzero.
                var gainMultiplier = (int)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(1048576.0 * MaxAttenuations[i] / SnrThresholds[i]), 0, 8388607);
                gainMultipliers.Add(gainMultiplier);
            }

            var values = PackValues(ValuesShiftedRightBy12Bits(gainMultipliers), 12, bitPackerFactory);
            return new EnrSubmitSubCommand(0x8030C2, values);
        }

        private EnrSubmitSubCommand CalcSubCommand4LowLevelNoiseThresholds()
        {
            var gain = EzairoCommonMethods.GetFftGainFor(NumFftBins);
            var channelInterpreter = new ChannelStartBinsInterpreter(NumFftBins, StartBins);
            // Calibration and gain adjustment are averaged from bins into channels so that index i
            // lines up with NoiseThresholds[i].
            var inputCal = channelInterpreter.BinsToChannelsByAverage(InputCal.Select(x => (decimal)x)).ToArray();
            var gainAdjust = channelInterpreter.BinsToChannelsByAverage(GainAdjust.Select(x => (decimal)x)).ToArray();

            var thresholdValues = new List<int>();
            for (var i = 0; i < NoiseThresholds.Length; i++)
            {
                var inputCalValue = inputCal[i];
                var gainAdjustValue = gainAdjust[i];
                // The level in dB, shifted by calibration, gain adjustment and FFT gain, uses the
                // same 65536 / 3.01 scale as the SNR thresholds.
                var thresholdValue = (int)CommonMath.StandardRound(65536.0M * (NoiseThresholds[i] + inputCalValue - gainAdjustValue + gain) / 3.01M);
                // The mask keeps the low 24 bits, so a negative value becomes its 24-bit two's
                // complement; for example, -4096 becomes 0xFFF000, which shifts to 0xFFF rather
                // than to -1.
                thresholdValues.Add(thresholdValue & 0xFFFFFF);
            }

            var values = PackValues(ValuesShiftedRightBy12Bits(thresholdValues), 12, bitPackerFactory);
            return new EnrSubmitSubCommand(0x8040C2, values);
        }

        private EnrSubmitSubCommand CalcSubCommand5HighLevelNoiseThresholds()
        {
            var gain = EzairoCommonMethods.GetFftGainFor(NumFftBins);
            var channelInterpreter = new ChannelStartBinsInterpreter(NumFftBins, StartBins);
            var inputCal = channelInterpreter.BinsToChannelsByAverage(InputCal.Select(x => (decimal)x)).ToArray();
            var gainAdjust = channelInterpreter.BinsToChannelsByAverage(GainAdjust.Select(x => (decimal)x)).ToArray();

            var thresholdValues = new List<int>();
            for (var i = 0; i < NoiseThresholds.Length; i++)
            {
                var inputCalValue = inputCal[i];
                var gainAdjustValue = gainAdjust[i];
                // Same conversion as sub-command 4 but from UpperNoiseThresholds, with index i
                // taken from NoiseThresholds, whose length Validate ties to it.
                var thresholdValue = (int)CommonMath.StandardRound(65536.0M * (UpperNoiseThresholds[i] + inputCalValue - gainAdjustValue + gain) / 3.01M);
                thresholdValues.Add(thresholdValue);
            }

            var values = PackValues(ValuesShiftedRightBy12Bits(thresholdValues), 12, bitPackerFactory);
            return new EnrSubmitSubCommand(0x8050C2, values);
        }

        /// <summary>
        /// Lets the int-returning calculation serve as a method group that yields long for
        /// sub-command 9's data.
        /// </summary>
        private long CalculateTimeConstantLong(int factor) => CalculateTimeConstantWord(factor);

        private EnrSubmitSubCommand CalcSubCommand6TimeConstants()
        {
            // Factors 2, 3 and 6 are fixed, and only the last four pairs come from settings. Each
            // inverse is 0x800000 minus its factor, so every pair sums to 0x800000.
            var expansionFactor = CalculateTimeConstantWord(2);
            var invExpansionFactor = 0x800000 - expansionFactor;

            var broadbandFactor = CalculateTimeConstantWord(3);
            var invBroadbandFactor = 0x800000 - broadbandFactor;

            var expSpeechTrackingFactor = CalculateTimeConstantWord(6);
            var invExpSpeechTrackingFactor = 0x800000 - expSpeechTrackingFactor;

            var holdFactor = CalculateTimeConstantWord(NoiseHoldSmoothingFactor);
            var invHoldFactor = 0x800000 - holdFactor;

            var fallingFactor = CalculateTimeConstantWord(NoiseFallingSmoothingFactor);
            var invFallingFactor = 0x800000 - fallingFactor;

            var normalFactor = CalculateTimeConstantWord(NoiseNormalSmoothingFactor);
            var invNormalFactor = 0x800000 - normalFactor;

            var nonAdaptiveFactor = CalculateTimeConstantWord(SpeechNonAdaptiveSmoothingFactor);
            var invNonAdaptiveFactor = 0x800000 - nonAdaptiveFactor;

            // Fifteen words in a fixed order, with the constant 0x400 as the thirteenth.
            var subCommandData = new long[]
            {
                expansionFactor, invExpansionFactor, broadbandFactor, invBroadbandFactor,
                expSpeechTrackingFactor, invExpSpeechTrackingFactor, holdFactor, invHoldFactor,
                fallingFactor, invFallingFactor, normalFactor, invNormalFactor, 0x400, nonAdaptiveFactor, invNonAdaptiveFactor
            };
            return new EnrSubmitSubCommand(0x8060C2, subCommandData);
        }

        private EnrSubmitSubCommand CalcSubCommand7LowNoiseGainFactors()
        {
            var lowNoiseFactors = new List<long>();
            for (var i = 0; i < ExpansionTransitionRatios.Length; i++)
            {
                // A zero attenuation yields a zero word and also avoids a decimal divide by zero,
                // which would throw DivideByZeroException.
                if (MaxAttenuations[i] == 0)
                {
                    lowNoiseFactors.Add(0);
                }
                else
                {
                    // The result is negative, clipped to -0x800000..0 and then masked to 24 bits;
                    // for example, ratio 0.5 and attenuation 10 give -1578106.88 × 1 / 10 ≈
                    // -157811, stored as 16777216 - 157811 = 16619405.
                    var tmpVariable = (int)CommonMath.ClipToLimits(CommonMath.StandardRound(-1578106.88M * (1.0M / ExpansionTransitionRatios[i] - 1) / MaxAttenuations[i]), -0x800000, 0);
                    lowNoiseFactors.Add(tmpVariable & 0xFFFFFF);
                }
            }
            return new EnrSubmitSubCommand(0x8070C2, lowNoiseFactors);
        }

        private EnrSubmitSubCommand CalcSubCommand8HighNoiseGainFactors()
        {
            var highNoiseFactors = new List<long>();
            for (var i = 0; i < NoiseReductionRatios.Length; i++)
            {
                if (MaxAttenuations[i] == 0)
                {
                    highNoiseFactors.Add(0);
                }
                else
                {
                    // The result is positive and clipped to 0..0x7FFFFF; for example, ratio 0.5
                    // and attenuation 10 give 1578106.88 × 0.5 / 10 ≈ 78905.
                    var tmpVariable = (int)CommonMath.ClipToLimits(CommonMath.StandardRound(1578106.88M * NoiseReductionRatios[i] / MaxAttenuations[i]), 0, 0x7FFFFF);
                    highNoiseFactors.Add(tmpVariable);
                }
            }
            return new EnrSubmitSubCommand(0x8080C2, highNoiseFactors);
        }

        private EnrSubmitSubCommand CalcSubCommand9SpeechBaseTimeConstants()
        {
            // Each adaptive factor goes through the same conversion as the time constants, and the
            // query is deferred, so the array is read when Data is enumerated rather than here.
            var values = SpeechAdaptiveSmoothingFactors.Select(CalculateTimeConstantLong);
            return new EnrSubmitSubCommand(0x8090C2, values);
        }

        /// <summary>
        /// Computes (NumFftBins / 32) × (16000 / SamplingRate) × 2^23 × 2^-factor, rounds it and
        /// clips it to 1..maxValue. For example, 32 bins at 16000 give 2^23 as the base, so factor
        /// 2 gives 0x200000, factor 16 gives 128, and factor 0 would clip to 0x7FFFFF. The lower
        /// clip keeps every word at least 1.
        /// </summary>
        private int CalculateTimeConstantWord(int factor, int maxValue = 0x7FFFFF) =>
            (int)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound((double)(NumFftBins / 32.0M * 16000M / SamplingRate) * 8388608 * Math.Pow(2, -factor)), 1, maxValue);

        private static IEnumerable<long> PackValues(IEnumerable<int> values, int numBitsPerValue, VariableBitValuePackerFactory bitPackerFactory)
        {
            // Values are added in order at numBitsPerValue bits each, and the packed bits come out
            // as 24-bit words.
            var bitPacker = bitPackerFactory.GetPacker(false);
            foreach (var x in values)
            {
                bitPacker.AddValue(x, numBitsPerValue);
            }

            return bitPacker.GetPackedDataAsLongs(24);
        }

        /// <summary>
        /// An arithmetic shift on int keeps the sign and leaves the upper bits of each value; for
        /// example, 217728 becomes 53.
        /// </summary>
        private static IEnumerable<int> ValuesShiftedRightBy12Bits(IEnumerable<int> values) => values.Select(x => x >> 12);
    }
}
