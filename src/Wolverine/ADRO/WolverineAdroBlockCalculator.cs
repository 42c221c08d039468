/*
 * Gathers every ADRO parameter group as 20-bit words and cuts each group into blocks through one
 * Blocker12By20BitToBytes instance. The constructor builds the sub-calculators. It derives the
 * update rate once from the FFT bins and ADRO variant and hands that same value to the slew and
 * adaptive calculators, so both work from one time base. Each public Get*Blocks method calls its
 * calculators again every time it runs, so the words come from the property group as it is at that
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;
using TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    class WolverineAdroBlockCalculator
    {
        public WolverineAdroBlockCalculator(FftBins fftBins, PropertyGroup calibration,
            IEnumerable<decimal> gainAdjusts, int adroVariant, PropertyGroup adroPropertyGroup)
        {
            TargetsCalculator = new WolverineAdroTargetsCalculator(fftBins, calibration, gainAdjusts, adroPropertyGroup);
            var updateRateCalculator = new WolverineAdroUpdateRateCalculator(fftBins, adroVariant);
            var updateRateHz = updateRateCalculator.UpdateRateHz;
            SlewsCalculator = new WolverineAdroSlewsCalculator(updateRateHz, adroPropertyGroup);
            OptionsCalculator = new WolverineAdroOptionalParametersCalculator(fftBins.NumberOfBins, adroPropertyGroup);
            AdaptiveParametersCalculator = new WolverineAdroAdaptiveParametersCalculator(
                updateRateHz, adroPropertyGroup);
            Blocker = new Blocker12By20BitToBytes();
        }

        private WolverineAdroAdaptiveParametersCalculator AdaptiveParametersCalculator { get; set; }

        private WolverineAdroOptionalParametersCalculator OptionsCalculator { get; set; }

        private WolverineAdroSlewsCalculator SlewsCalculator { get; set; }

        private Blocker12By20BitToBytes Blocker { get; set; }

        private WolverineAdroTargetsCalculator TargetsCalculator { get; set; }

        public IEnumerable<IEnumerable<long>> GetMolBlocks()
        {
            return GetTargetBlocks(TargetsCalculator.GetMolWords(), TargetsCalculator.GetMolDeltasWords());

        }

        /// <summary>
        /// Target words come first and the matching delta words follow in one stream, and only then
        /// is that stream cut into blocks.
        /// </summary>
        private IEnumerable<IEnumerable<long>> GetTargetBlocks(IEnumerable<long> targetWords, IEnumerable<long> deltaWords)
        {
            return Blocker.ToBlocks(targetWords.Concat(deltaWords));
        }

        public IEnumerable<IEnumerable<long>> GetAudBlocks()
        {
            return GetTargetBlocks(TargetsCalculator.GetAudWords(), TargetsCalculator.GetAudDeltasWords());
        }

        public IEnumerable<IEnumerable<long>> GetComfBlocks()
        {
            return GetTargetBlocks(TargetsCalculator.GetComfWords(), TargetsCalculator.GetComfDeltasWords());
        }

        public IEnumerable<IEnumerable<long>> GetMaxGainBlocks()
        {
            return GetTargetBlocks(TargetsCalculator.GetMaxGainWords(), TargetsCalculator.GetMaxGainDeltasWords());
        }

        public IEnumerable<IEnumerable<long>> GetSlewBlocks()
        {
            // The six slew words go in the order high up, high down, mid up, mid down, gain up,
            // gain down; reordering this array changes which value lands in which word position.
            var controlWords = new[]
                {
                    SlewsCalculator.GetHighUpSlewWord(),
                    SlewsCalculator.GetHighDownSlewWord(),
                    SlewsCalculator.GetMidUpSlewWord(),
                    SlewsCalculator.GetMidDownSlewWord(),
                    SlewsCalculator.GetGainUpSlewWord(),
                    SlewsCalculator.GetGainDownSlewWord()
                };
            return Blocker.ToBlocks(controlWords);
        }

        public IEnumerable<IEnumerable<long>> GetOptionsBlocks()
        {
            return Blocker.ToBlocks(OptionsCalculator.GetOptionsWords());
        }

        public IEnumerable<IEnumerable<long>> GetAdaptiveParametersBlocks()
        {
            // When adaptive parameters are unsupported, this hands an empty word sequence to the
            // blocker.
            return Blocker.ToBlocks(AdaptiveParametersCalculator.GetAdaptiveParametersControlWords());
        }
    }
}
