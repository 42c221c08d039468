/*
 * Turns the ENR words produced by WolverineEnrCalculator into blocks for sending, with one public
 * method per data type. Each method asks the calculator for that type's word sequence and hands it
 * to one of three blockers. Types 0, 5, 6 and 7 and extended type 1 use NoPackingBlocker. Type 1
 * uses Bottom10BitsBlocker. Types 2, 3 and 4 and extended type 0 use Top10BitsBlocker. The
 * calculator is built and validated in the constructor, so invalid ENR properties make
 * construction throw before any block is requested.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.Wolverine;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Wolverine.ENR
{
    internal class WolverineEnrBlockCalculator
    {
        /// <summary>
        /// All four arguments go straight to the calculator, whose constructor runs the ENR
        /// property range checks. The blockers are constructed without arguments and are shared by
        /// every Get method.
        /// </summary>
        public WolverineEnrBlockCalculator(FftBins fftBins, PropertyGroup calibration, IEnumerable<decimal> gainAdjusts, PropertyGroup enrPropertyGroup)
        {
            Calculator = new WolverineEnrCalculator(fftBins, calibration, gainAdjusts, enrPropertyGroup);
            NoPackingBlocker = new Blocker12By20BitToBytes();
            Top10BitsBlocker = new Blocker24ByTop10BitsToBytes();
            Bottom10BitsBlocker = new Blocker24By10BitsToBytes();
        }

        private Blocker24By10BitsToBytes Bottom10BitsBlocker { get; set; }
        private Blocker24ByTop10BitsToBytes Top10BitsBlocker { get; set; }

        private WolverineEnrCalculator Calculator { get; set; }
        private Blocker12By20BitToBytes NoPackingBlocker { get; set; }

        public IEnumerable<IEnumerable<long>> GetDataType0ValuesEnableAndChannelNumbersBlocks()
        {
            // Type 0 holds one word when ENR is disabled and four when enabled, so the number of
            // blocks returned here follows the enable flag.
            return NoPackingBlocker.ToBlocks(Calculator.GetDataType0ValuesEnableAndChannelNumbers());
        }

        public IEnumerable<IEnumerable<long>> GetDataType1ValuesNumBinsInEnrChannelsBlocks()
        {
            return Bottom10BitsBlocker.ToBlocks(Calculator.GetDataType1ValuesNumBinsInEnrChannels());
        }

        public IEnumerable<IEnumerable<long>> GetDataType2ValuesSnrThresholdsBlocks()
        {
            // Types 2, 3 and 4 and extended type 0 share this one blocker instance. Changing the
            // blocker in one method changes only that type's packing.
            return Top10BitsBlocker.ToBlocks(Calculator.GetDataType2ValuesSnrThresholds());
        }

        public IEnumerable<IEnumerable<long>> GetDataType3ValuesGainMultiplierBlocks()
        {
            return Top10BitsBlocker.ToBlocks(Calculator.GetDataType3ValuesGainMultiplier());
        }

        public IEnumerable<IEnumerable<long>> GetDataType4LowNoiseLevelThreshBlocks()
        {
            return Top10BitsBlocker.ToBlocks(Calculator.GetDataType4LowNoiseLevelThresh());
        }

        public IEnumerable<IEnumerable<long>> GetDataType5TimeConstantsBlocks()
        {
            return NoPackingBlocker.ToBlocks(Calculator.GetDataType5TimeConstants());
        }

        public IEnumerable<IEnumerable<long>> GetDataType6LowNoiseGainFactorsBlocks()
        {
            return NoPackingBlocker.ToBlocks(Calculator.GetDataType6LowNoiseGainFactors());
        }

        public IEnumerable<IEnumerable<long>> GetDataType7HighNoiseGainFactorsBlocks()
        {
            return NoPackingBlocker.ToBlocks(Calculator.GetDataType7HighNoiseGainFactors());
        }

        public IEnumerable<IEnumerable<long>> GetExtendedDataType0HighNoiseLevelThreshBlocks()
        {
            // The calculator returns an empty sequence for ENR version 1, so this method yields
            // whatever the blocker makes of no words for that version.
            return Top10BitsBlocker.ToBlocks(Calculator.GetExtendedDataType0HighNoiseLevelThresh());
        }

        public IEnumerable<IEnumerable<long>> GetExtendedDataType1AdaptiveSpeechTimeConstantsBlocks()
        {
            return NoPackingBlocker.ToBlocks(Calculator.GetExtendedDataType1AdaptiveSpeechTimeConstants());
        }
    }
}
