/*
 * Converts beep and volume settings into device words. The constructor stores the settings and
 * builds a calibration interpreter from the calibration group, using zero-filled gain adjustments.
 * Each Get...Word method then computes one word from those stored values. The volume and
 * beep-frequency words are masked to 20 bits, so a negative result comes out as its 20-bit two's
 * complement.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.ProgramConfig
{
    using System;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using Utilities;

    internal class WolverineProgramConfigCalculator
    {
        public WolverineProgramConfigCalculator(FftBins fftBins, PropertyGroup calibration, int beepLeveldB, int beepFrequencyHz, int volumeMindB, int volumeMaxdB)
        {
            FftBins = fftBins;
            BeepLeveldB = beepLeveldB;
            BeepFrequencyHz = beepFrequencyHz;
            VolumeMindB = volumeMindB;
            VolumeMaxdB = volumeMaxdB;

            var zeroGainAdjusts = new decimal[fftBins.NumberOfBins];
            CalibrationInterpreter = new CalibrationInterpreterScheme1(calibration, zeroGainAdjusts, fftBins);
        }

        private FftBins FftBins { get; set; }

        private int BeepLeveldB { get; set; }

        private int BeepFrequencyHz { get; set; }

        private int VolumeMindB { get; set; }

        private int VolumeMaxdB { get; set; }

        private CalibrationInterpreterScheme1 CalibrationInterpreter { get; set; }

        public long GetBeepLevelWord()
        {
            var channelCompensation = WolverineCommonMethods.GetChannelCompensation(FftBins.NumberOfBins);
            // The beep level plus the interpolated total output calibration at the beep frequency
            // is divided by 3.01. The channel compensation for the bin count is subtracted on the
            // next line.
            var target = ((decimal)BeepLeveldB + CalibrationInterpreter.GetTotalOutputCalForFrequency(BeepFrequencyHz)) / 3.01M;
            // 524288 is 2^19, and each unit of (target - compensation + 1) scales it by the square
            // root of two. When that sum is 0 the word is 524288, and when it is -2 the word is
            // 262144.
            return (524288 * Math.Pow(2, (double)((target - channelCompensation + 1) * (decimal)0.5))).StandardRound();
        }

        public long GetBeepFrequencyWord()
        {
            // For example, a beep at a quarter of the sample rate makes the cosine 0, giving
            // -16384, which the mask turns into 1032192.
            return (-8192 * (2 - (2 * Math.Cos(2.0 * Math.PI * BeepFrequencyHz / (double)FftBins.SampleRateHz)))).StandardRound() & 0xFFFFF;
        }

        public long GetVolumeMinWord()
        {
            return GetVolumeWord(VolumeMindB);
        }

        public long GetVolumeMaxWord()
        {
            return GetVolumeWord(VolumeMaxdB);
        }

        private static long GetVolumeWord(int volumedB)
        {
            // The scale is 4096 units per 6.02 dB. For -12 dB the product rounds to -8165, and the
            // mask gives 1048576 - 8165 = 1040411.
            return ((volumedB / 6.02 * 4096).StandardRound() & 0xFFFFF);
        }
    }
}
