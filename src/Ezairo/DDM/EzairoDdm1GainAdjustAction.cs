/*
 * Supplies a flat gain adjustment for the DDM module, derived from the calibrated mic delay and
 * the sample rate fixed at construction. Every FFT bin gets the same value, and inputs other than
 * DDM get zero.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using DdmPropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM.DdmPropertyItemIds;

namespace TorreVik.Eulear.EulearApi.Ezairo.DDM
{
    class EzairoDdm1GainAdjustAction : GainAdjustAction
    {
        public EzairoDdm1GainAdjustAction(decimal sampleRateHz)
        {
            this.SampleRateHz = sampleRateHz;
        }

        public decimal SampleRateHz { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(DdmPropertyItemIds.DdmModule + StandardInternalActionIds.GainAdjustActionSuffix);
        }

        public override IEnumerable<decimal> GetGainAdjust(EulearActionParams eulearActionParams, int numFftBins)
        {
            decimal gain;
            if (eulearActionParams.PropertyToActOn[StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier.Equals(DdmPropertyItemIds.DdmModule))
            {
                decimal micDelaySeconds = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.CalibrationModule][CalibrationScheme2PropertyItemIds.MicDelay_us].GetDecimal()/1000000;
                // Half the mic delay measured in samples, held to 0..1. For example, 16000 Hz and
                // 62.5 µs give 0.5, so the gain is 20·log10(2), about 6.02 dB before rounding,
                // while any offset of 1 or more gives 0 dB.
                decimal maxDelayOffsetSamples = CommonMath.ClipToLimits(0.5M * SampleRateHz * micDelaySeconds, 0.0M, 1.0M);
                if (maxDelayOffsetSamples <= 0)
                {
                    // A zero offset would divide by zero in the log branch, so a fixed 140 is used
                    // instead.
                    gain = 140;
                }
                else
                {
                    gain = (decimal)(CommonMath.StandardRound(20.0 * Math.Log(((double)(1.0M / maxDelayOffsetSamples)), 10.0)));
                }
            }
            else
            {
                gain = 0.0M;
            }
            return Enumerable.Repeat(gain, numFftBins);
        }
    }
}
