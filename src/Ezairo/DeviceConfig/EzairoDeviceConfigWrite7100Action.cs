/*
 * Supplies the 7100's 1.94 V full scale and the matching voltage-to-word scaling to the shared
 * write action.
 */
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.DeviceConfig
{
    internal class EzairoDeviceConfigWrite7100Action : EzairoDeviceConfigWriteAction
    {
        protected override decimal MaximumAllowableBatteryVoltage { get; } = 1.94m;

        public EzairoDeviceConfigWrite7100Action(int numFftBins) : base(numFftBins)
        {
        }

        /// <summary>
        /// A voltage of 1.5 V gives 1.5 / 1.94 * 255 = 197.16, rounded to 197, which the 7100 read
        /// conversion turns back into 1.50 V. Results are clipped to 0..1024.
        /// </summary>
        protected override long ConvertBatteryVoltageToDspWord(decimal batteryVoltage)
        {
            // convert from battery voltage to dsp word (0 = undefined, 255 = 1.94V);
            return (long)(batteryVoltage / MaximumAllowableBatteryVoltage * 255)
                 .StandardRound(0)
                 .ClipToLimits(0, 1024);
        }
    }
}
