using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.DeviceConfig
{
    internal class EzairoDeviceConfigRead7100Action : EzairoDeviceConfigReadAction
    {
        public EzairoDeviceConfigRead7100Action(int numFftBins) : base(numFftBins)
        {}

        /// <summary>
        /// Worked example: word 200 gives 200 * 1.94 / 255 = 1.5216, rounded to 1.52 V; the full
        /// scale is 1.94 V, not 2.0 V.
        /// </summary>
        protected override decimal ConvertDspWordToBatteryVoltage(long dspWord)
        {
            // for Ezairo 7100 and Ezairo 7150: 255 = 1.94V
            //                                    0 = undefined
            // return a two decimal places result (e.g. return 0.15, rather than 0.150000001)
            return CommonMath.StandardRound((decimal)dspWord * 1.94m / 255, 2);
        }
    }
}
