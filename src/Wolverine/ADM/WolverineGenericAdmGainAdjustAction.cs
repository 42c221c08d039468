/*
 * Supplies a gain adjustment for each FFT bin for the ADM input. When the device's selected input
 * module is this one, a microphone delay taken from calibration entry 5 is converted to decibels
 * and repeated for every bin. For any other input, every bin gets 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADM
{
    internal class WolverineGenericAdmGainAdjustAction : GainAdjustAction
    {
        private const int AdmCalibrationId = 5;

        public WolverineGenericAdmGainAdjustAction(string inputModulePropertyItemId, decimal sampleRateHz)
        {
            InputModulePropertyItemId = inputModulePropertyItemId;
            SampleRateHz = sampleRateHz;
        }

        public decimal SampleRateHz { get; private set; }

        public string InputModulePropertyItemId { get; private set; }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(InputModulePropertyItemId + StandardInternalActionIds.GainAdjustActionSuffix);
        }

        public override IEnumerable<decimal> GetGainAdjust(EulearActionParams eulearActionParams, int numFftBins)
        {
            var inputModule = eulearActionParams.PropertyToActOn[StandardPropertyItemIds.InputModule].AsChoice();
            var inputModuleChoiceId = inputModule.Value.ChoiceIdentifier;

            decimal micDelayGainAdjust = 0;
            if (inputModuleChoiceId == InputModulePropertyItemId)
            {
                var calId = AdmCalibrationId.ToString();
                var calibrationNumericCollectionItem = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.CalibrationModule][calId].AsNumericCollection();
                // Only the first calibration value is used; an empty collection throws instead of
                // defaulting to 0.
                if (calibrationNumericCollectionItem.Values.Count == 0)
                {
                    throw new InvalidOperationException("Cannot get gain adjust for " + InputModulePropertyItemId + ". Data for Calibration id '" + calId + "' is empty");
                }
                var micDelayTenthMicroSecond = calibrationNumericCollectionItem.Values[0];
                micDelayGainAdjust = CalculateGainAdjust(micDelayTenthMicroSecond, SampleRateHz);
            }
            return Enumerable.Repeat(micDelayGainAdjust, numFftBins);
        }

        public static decimal CalculateGainAdjust(decimal micDelayTenthMicroSecond, decimal sampleRateHz)
        {
            // Dividing tenths of a microsecond by 10^7 gives seconds, and multiplying by the
            // sample rate gives samples; for example, 250 at 16000 Hz is 0.4 samples.
            var micDelayInSamples = micDelayTenthMicroSecond / 10000000 * sampleRateHz;
            var micDelayGainAdjust = 0m;
            // A zero delay skips the division and yields 0 dB.
            if (micDelayInSamples != 0)
            {
                // The gain is 20·log10(1 / delay in samples), rounded to whole dB: 0.4 samples
                // gives 20·log10(2.5) ≈ 7.96, so 8, and 2 samples gives −6. A negative delay makes
                // the logarithm NaN, and the decimal cast then throws OverflowException.
                micDelayGainAdjust = CommonMath.StandardRound(ConvertLinearToDbGain(1 / micDelayInSamples), 0);
            }
            return micDelayGainAdjust;
        }

        private static decimal ConvertLinearToDbGain(decimal value)
        {
            return (decimal) (20 * Math.Log10((double) (value)));
        }
    }
}
