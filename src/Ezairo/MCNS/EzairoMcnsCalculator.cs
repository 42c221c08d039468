/*
 * Validates multichannel noise settings and turns them into an ordered list of sub-commands, each
 * a command id with a sequence of data words. GetCommandData always emits the configuration
 * sub-command first and adds five per-channel sub-commands only when Enabled is set. Each builder
 * creates its own ChannelStartBinsInterpreter from NumFftBins and StartBins, so all of them see
 * the same channel layout. The per-channel arrays are indexed in step with each other, and
 * GetCommandData does not call Validate, so callers must validate first to keep the lengths,
 * ranges and divisors sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCNS
{
    class EzairoMcnsCalculator
    {
        /// <summary>
        /// Stores the given arrays without copying or checking them; Validate does all checking.
        /// </summary>
        public EzairoMcnsCalculator(int numFftBins, decimal samplingRate, int[] inputCal, int[] gainAdjust, bool enabled,
            int[] startBins, int[] expansionThresholds, decimal[] expansionRatios, int[] offsetTimeConstants, int[] onsetTimeConstants)
        {
            NumFftBins = numFftBins;
            SamplingRate = samplingRate;
            InputCal = inputCal;
            GainAdjust = gainAdjust;
            Enabled = enabled;
            StartBins = startBins;
            ExpansionThresholds = expansionThresholds;
            OffsetTimeConstants = offsetTimeConstants;
            OnsetTimeConstants = onsetTimeConstants;
            ExpansionRatios = expansionRatios;
        }

        int NumFftBins { get; set; }
        decimal SamplingRate { get; set; }
        int[] InputCal { get; set; }
        int[] GainAdjust { get; set; }
        bool Enabled { get; set; }
        int[] StartBins { get; set; }
        int[] ExpansionThresholds { get; set; }
        decimal[] ExpansionRatios { get; set; }
        int[] OffsetTimeConstants { get; set; }
        int[] OnsetTimeConstants { get; set; }

        public void Validate()
        {
            // StartBins sets the channel count, and every other per-channel array must have the
            // same length.
            int numActiveChannelsCount = StartBins.Length;
            if (numActiveChannelsCount != ExpansionThresholds.Length
                || numActiveChannelsCount != ExpansionRatios.Length
                || numActiveChannelsCount != OffsetTimeConstants.Length
                || numActiveChannelsCount != OnsetTimeConstants.Length)
            {
                throw new System.InvalidOperationException("Channel data lengths do not match");
            }

            // Allows 1 to 24 channels, so an empty StartBins is rejected here.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("MCNS NumActiveChannels" ,
                string.Empty,
                numActiveChannelsCount,
                1,
                24);
            // The interpreter checks that the start bins fit NumFftBins.
            var startBinsInterpreter = new ChannelStartBinsInterpreter(NumFftBins, StartBins); 
            startBinsInterpreter.ThrowIfInvalid();
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(ExpansionThresholds, 0, 80, "dBSPL", "MCNS ExpansionThresholds");
            // The 0.20 lower bound keeps 1/ratio finite. At 0.20 the ratio word comes to 2097152 *
            // 4 = 8388608, which the later clip trims to 8388607.
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(ExpansionRatios, 0.20M, 1.00M, "", "MCNS ExpansionRatios");
            // A minimum of 1 ms keeps the divisor in CalculateTimeConstantWord nonzero.
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(OffsetTimeConstants, 1, 1023, "ms", "MCNS OffsetTimeConstants");
            ExceptionMethods.ThrowInvalidOperationIfAnyOutOfRange(OnsetTimeConstants, 1, 1023, "ms", "MCNS OnsetTimeConstants");
        }

        /// <summary>
        /// List order is the order the sub-commands are returned in; a disabled block yields only
        /// the configuration sub-command.
        /// </summary>
        public IEnumerable<McnsSubCommand> GetCommandData()
        {
            var result = new List<McnsSubCommand>();
            result.Add(GetConfigSubCommand());
            if (Enabled)
            {
                result.Add(GetNumBinsInChannelsSubCommand());
                result.Add(GetExpansionThresholdsSubCommand());
                result.Add(GetExpansionOffsetTimeConstantsSubCommand());
                result.Add(GetExpansionOnsetTimeConstantsSubCommand());
                result.Add(GetExpansionRatiosSubCommand());
            }
            return result;
        }

        private McnsSubCommand GetConfigSubCommand()
        {
            // The first word is the enable flag. When disabled it is the only word; otherwise the
            // three channel counts follow it.
            var data = new List<long> { Enabled ? 1 : 0 };
            if (Enabled)
            {
                var channelSettings = new ChannelStartBinsInterpreter(NumFftBins, StartBins);
                data.Add(channelSettings.NumberOfChannels);
                data.Add(channelSettings.NumberOfSingleBinChannels);
                data.Add(channelSettings.NumberOfMultiBinChannels);
            }
            return new McnsSubCommand(0x800092, data);
        }

        private McnsSubCommand GetNumBinsInChannelsSubCommand()
        {
            var channelSettings = new ChannelStartBinsInterpreter(NumFftBins, StartBins);
            var numberOfBinsPerMultiBinChannel = channelSettings.NumberOfBinsPerChannel;
            int numOfSingleBinChannels = channelSettings.NumberOfSingleBinChannels;
            // Drops the first NumberOfSingleBinChannels entries of the per-channel bin counts and
            // sends the rest. The query is lazy and only runs when Data is enumerated.
            var data = numberOfBinsPerMultiBinChannel.Skip(numOfSingleBinChannels).Select(x => (long) x);
            return new McnsSubCommand(0x801092, data);
        }

        private McnsSubCommand GetExpansionThresholdsSubCommand()
        {
            var data = new List<long>();
            var channelSettings = new ChannelStartBinsInterpreter(NumFftBins, StartBins);
            // InputCal and GainAdjust hold per-bin values; averaging maps them onto one value per
            // channel, indexed like ExpansionThresholds.
            decimal[] inputCalValues = channelSettings.BinsToChannelsByAverage(InputCal.Select(x => (decimal) x)).ToArray();
            decimal[] gainAdjustValues = channelSettings.BinsToChannelsByAverage(GainAdjust.Select(x => (decimal)x)).ToArray();
            decimal ffTgainDb = EzairoCommonMethods.GetFftGainFor(NumFftBins);

            int channelIndex = 0;
            foreach (int threshold in ExpansionThresholds)
            {
                // word = round(65536 * (threshold + inputCal - gainAdjust + fftGain) / 3.01). For
                // example, threshold 40 with the other terms 0 gives 2621440 / 3.01 = 870910.3,
                // which rounds to 870910.
                long value = (long)CommonMath.StandardRound(new decimal(65536) * (threshold + inputCalValues[channelIndex] -
                                              gainAdjustValues[channelIndex] + ffTgainDb) / 3.01M, 0);
                // Keeps the low 24 bits, so a negative sum becomes its 24-bit two's complement
                // form; for example, -1 becomes 0xFFFFFF.
                value = value & 0xFFFFFF;
                data.Add(value);
                channelIndex++;
            }
            return new McnsSubCommand(0x802092, data);
        }

        private McnsSubCommand GetExpansionOffsetTimeConstantsSubCommand()
        {
            var data = OffsetTimeConstants.Select(CalculateTimeConstantWord);
            return new McnsSubCommand(0x803092, data);
        }

        private McnsSubCommand GetExpansionOnsetTimeConstantsSubCommand()
        {
            var data = OnsetTimeConstants.Select(CalculateTimeConstantWord);
            return new McnsSubCommand(0x804092, data);
        }

        private McnsSubCommand GetExpansionRatiosSubCommand()
        {
            var data = new List<long>();
            foreach (decimal expansionRatio in ExpansionRatios)
            {
                // word = round(2097152 * (1/ratio - 1)). A ratio of 1.00 gives 0 and 0.50 gives
                // 2097152, and the result is then clipped to 0..8388607.
                decimal value = CommonMath.StandardRound(2097152.00M*(1/expansionRatio - 1), 0);
                data.Add((long)CommonMath.ClipToLimits(value, 0, 8388607));
            }
            return new McnsSubCommand(0x805092, data);
        }

        long CalculateTimeConstantWord(int timeConstantms)
        {
            // Computes round(1000/tc * 25 * NumFftBins / SamplingRate * 65536 / 3.01), clipped to
            // 1..8388607. For example, tc 10 with 16 bins at 16000 gives 2.5 * 65536 / 3.01 =
            // 54431.9, which rounds to 54432. Shorter time constants give larger words.
            return (long)CommonMath.ClipToLimits(CommonMath.StandardRound(1000 / (decimal)timeConstantms *25 * NumFftBins / SamplingRate *65536 / 3.01M, 0), 1, 8388607);
        }

        /// <summary>
        /// Pairs a command id with its data words. Data may be a lazy query over the calculator's
        /// arrays, evaluated when enumerated.
        /// </summary>
        public class McnsSubCommand
        {
            public McnsSubCommand(int commandId, IEnumerable<long> data)
            {
                CommandId = commandId;
                Data = data;
            }

            public int CommandId { get; private set; }
            public IEnumerable<long> Data { get; private set; }
        }
    }
}
