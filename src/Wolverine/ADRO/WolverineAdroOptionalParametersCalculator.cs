/*
 * Builds the ADRO options payload as two words: the FFT bin count, followed by one word that packs
 * four enable flags as bits.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;
using CAS = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    class WolverineAdroOptionalParametersCalculator
    {

        public WolverineAdroOptionalParametersCalculator(int numberOfFftBins, PropertyGroup adroPropertyGroup)
        {
            NumberOfFftBins = numberOfFftBins;
            AdroPropertyGroup = adroPropertyGroup;
        }

        private long NumberOfFftBins { get; set; }
        private PropertyGroup AdroPropertyGroup { get; set; }

        public  IEnumerable<long> GetOptionsWords()
        {
            // Bit values: 1 for FixedGainEnabled, 2 when MolsEnabled is false, 4 for
            // MinGainEnabled, 8 for AdaptiveEnabled; for example fixed gain on, Mols on, min gain
            // off and adaptive on give 1 + 0 + 0 + 8 = 9.
            return new[]
            {
                NumberOfFftBins,
                GetIntForBool(CAS.CasPropertyItemIds.FixedGainEnabled) +
                2 * GetIntForNotBool(CAS.CasPropertyItemIds.MolsEnabled) +
                4 * GetIntForBool(CAS.CasPropertyItemIds.MinGainEnabled) +
                8 * GetIntForBool(CAS.CasPropertyItemIds.AdaptiveEnabled),
                
            };

        }

        private long GetIntForNotBool(string propertyItemId)
        {
            return BoolToInt(!GetBoolFor(propertyItemId));
        }

        private long GetIntForBool(string propertyItemId)
        {
            return BoolToInt(GetBoolFor(propertyItemId));
        }

        private static long BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }

        private bool GetBoolFor(string propertyItemId)
        {
            // A missing item reads as false, so an absent MolsEnabled still sets the value-2 bit
            // through the inverted flag.
            return AdroPropertyGroup[propertyItemId].AsBoolOrFalseIfNull();
        }

    }
}
