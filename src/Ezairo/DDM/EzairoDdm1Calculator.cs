/*
 * Builds the DDM1 submit command from the settings held by the shared DDM calculator base.
 * GetDdm1SubmitData always emits the enabled word. Only when DDM is enabled does it add eleven
 * more words, taken from the base helpers plus the local omni threshold word, under a command id
 * that also comes from the base.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.DDM
{
    class EzairoDdm1Calculator : EzairoDdmCalculatorCommon
    {
        public EzairoDdm1Calculator(FftBins fftBins, bool ddmEnabled, decimal omniThreshold, bool openEarModeEnabled, decimal openEarModeCutoffFrequencyHz, DdmMode ddmMode, FdmPolarPattern fdmPolarPattern, decimal compensatingFilterCutoffFrequencyHz, decimal adaptionFilterTimeConstantMilliseconds, bool omniThresholdAppliesToFdm, decimal micDelayMicroSeconds, decimal micSensitivity, decimal averageInputCal)
            : base(fftBins, ddmEnabled, omniThreshold, openEarModeEnabled, openEarModeCutoffFrequencyHz, ddmMode, fdmPolarPattern, compensatingFilterCutoffFrequencyHz, adaptionFilterTimeConstantMilliseconds, omniThresholdAppliesToFdm, micDelayMicroSeconds, micSensitivity, averageInputCal)
        {

        }

        /// <summary>
        /// Word order is positional: the list is one word long when DDM is off and twelve when it
        /// is on, with the omni threshold as the seventh word.
        /// </summary>
        public SubmitCommandData GetDdm1SubmitData()
        {
            var dirData = new List<long>() { GetEnabledWord() };
            if (DdmEnabled)
            {
                dirData.AddRange(new long[]
                {
                    GetHighPassFilterEnabledWord(),
                    GetFixedDirectionalMicPatternWord(),
                    GetMicAdationEnabledWord(),
                    GetMicSpacingWord(),
                    GetMicMatchWord(),
                    GetOmniThresholdWordDdm1(),
                    GetAdaptionRateWord(),
                    GetIntegratorCoefficientWord(),
                    GetFilterCoefficientB0Word(),
                    GetFilterCoefficientA1Word(),
                    GetFilterCoefficientB1Word()
                });
            }

            return new SubmitCommandData(DdmSubmitCommandId, dirData);
        }



        /// <summary>
        /// Produces a 24-bit word. It stays at the most negative 24-bit value unless the mode is
        /// adaptive or the threshold is set to apply to FDM.
        /// </summary>
        private long GetOmniThresholdWordDdm1()
        {
            long omniThreshold = -8388608;
            if (OmniThresholdAppliesToFdm || DdmModeValue == DdmMode.AdaptiveDirectionalMic)
            {
                // Log2 of half the bin count plus (threshold + input cal) / 3.01, in 16.16 form,
                // then clipped to signed 24 bits. With 128 bins and a sum of 0 this gives 65536 *
                // 6 = 393216.
                omniThreshold = (long)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(65536.0 * (Math.Log((double)FftBins.NumberOfBins / 2.0, 2) + (double)((OmniThreshold + AverageInputCal) / 3.01M))), -8388608, 8388607);
            }
            // Masking keeps the low 24 bits of the two's-complement value, so the default -8388608
            // is sent as 0x800000 and -1 would be sent as 0xFFFFFF.
            return omniThreshold & 0x00FFFFFF;
        }
    }
}
