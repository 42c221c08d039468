using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.DeviceConfig
{
    internal class EzairoDeviceConfigRead5900Action : EzairoDeviceConfigReadAction
    {
        public EzairoDeviceConfigRead5900Action(int numFftBins) : base(numFftBins)
        {}

        /// <summary>
        /// Worked example: word 128 gives 128 * 2.0 / 255 = 1.0039, rounded to 1.00 V; word 0 gives
        /// 0.00.
        /// </summary>
        protected override decimal ConvertDspWordToBatteryVoltage(long dspWord)
        {
            // for Ezairo 5900: 255 = 2.0V
            //                    0 = undefined
            // return a two decimal places result (e.g. return 0.15, rather than 0.150000001)
            return CommonMath.StandardRound((decimal)dspWord * 2.0m / 255, 2);
        }
    }
}
