/*
 * Turns the ADRO property group's adaptive settings into fixed-point control words, using an
 * update rate the caller supplies. GetAdaptiveParametersControlWords is the only entry point: it
 * returns no words when adaptation is unavailable, and otherwise returns two words in a fixed
 * order, the SNR threshold and then the adaptation time.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;
using CAS = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
    internal class WolverineAdroAdaptiveParametersCalculator
    {

        public WolverineAdroAdaptiveParametersCalculator(decimal updateRateHz, PropertyGroup adroPropertyGroup)
        {
            UpdateRateHz = updateRateHz;
            AdroPropertyGroup = adroPropertyGroup;
        }

        private decimal UpdateRateHz { get; set; }
        private PropertyGroup AdroPropertyGroup { get; set; }

        public IEnumerable<long> GetAdaptiveParametersControlWords()
        {
            // When the AdaptiveEnabled item is null the result is empty, so the block calculator
            // gets no words at all for this group.
            if (!IsSupported())
                return new long[0];
            return new[]
            {
                GetSnrThresholdWord(),
                GetAdaptationTimeWord(),
            };

        }

        private bool IsSupported()
        {
            return AdroPropertyGroup[CAS.CasPropertyItemIds.AdaptiveEnabled].IsNotNull();
        }

        private long GetSnrThresholdWord()
        {
            // The dB threshold is multiplied by 4096 and divided by 3.01; for example 6.02 dB
            // gives 6.02 * 4096 / 3.01 = 8192.
            return FixedPointType.S19F0.DecimalToFixedPoint(DecimalFor(CAS.CasPropertyItemIds.SnrThreshold_dB) * 4096 / ((decimal) 301 / 100));
        }

        private long GetAdaptationTimeWord()
        {
            var adaptationTime_s = DecimalFor(CAS.CasPropertyItemIds.AdaptionTime_s);
            // A zero time is sent as 0 instead of dividing by zero; otherwise 2 s at 128 Hz gives
            // 524288 / 256 = 2048.
            if (adaptationTime_s == decimal.Zero)
                return 0;
            return FixedPointType.S19F0.DecimalToFixedPoint(524288 / (adaptationTime_s * UpdateRateHz));
        }

        private decimal DecimalFor(string propertyId)
        {
            return AdroPropertyGroup[propertyId].AsNumeric().Value;
        }
    }
}
