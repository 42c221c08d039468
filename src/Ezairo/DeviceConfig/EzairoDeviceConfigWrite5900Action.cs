/*
 * Supplies the 5900's 2.0 V full scale and the matching voltage-to-word scaling to the shared
 * write action.
 */
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.DeviceConfig
{
    internal class EzairoDeviceConfigWrite5900Action : EzairoDeviceConfigWriteAction
    {
        protected override decimal MaximumAllowableBatteryVoltage { get; } = 2.0m;

        public EzairoDeviceConfigWrite5900Action(int numFftBins) : base(numFftBins)
        {
        }

        /// <summary>
        /// A voltage of 1.5 V gives 1.5 / 2.0 * 255 = 191.25, rounded to 191. The result is clipped
        /// to 0..1024, so a negative voltage becomes 0.
        /// </summary>
        protected override long ConvertBatteryVoltageToDspWord(decimal batteryVoltage)
        {
            // convert from battery voltage to dsp word (0 = undefined, 255 = 2.0V);
            return (long)(batteryVoltage / MaximumAllowableBatteryVoltage * 255)
                    .StandardRound(0)
                    .ClipToLimits(0, 1024);
        }
    }
}
