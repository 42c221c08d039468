/*
 * Turns program-level settings into the seven words of one device command: beep level and
 * frequency, minimum and maximum volume, input mode, and flat battery beep frequency and level.
 * Callers construct it with all values, call Validate, then GetSubmitData. Nothing here enforces
 * that order, so skipping Validate passes unchecked values through. Level words are shaped by the
 * output calibration curve interpolated at the beep frequency, and frequency words by the FFT
 * sample rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.ProgramConfig
{
    internal class EzairoProgramConfigCalculator
    {
        public EzairoProgramConfigCalculator(FftBins fftBins, IEnumerable<Point2D> outputCal, int beepLeveldB, int beepFrequencyHz, int volumeMindB, int volumeMaxdB, int inputMode, int flatBatteryBeepLevel,
            int flatBatteryBeepFrequencyHz)
        {
            FftBins = fftBins;
            OutputCal = outputCal;
            BeepLeveldB = beepLeveldB;
            BeepFrequencyHz = beepFrequencyHz;
            VolumeMindB = volumeMindB;
            VolumeMaxdB = volumeMaxdB;
            InputModeId = inputMode;
            FlatBatteryBeepLeveldB = flatBatteryBeepLevel;
            FlatBatteryBeepFrequencyHz = flatBatteryBeepFrequencyHz;
        }

        private FftBins FftBins { get; set; }
        private IEnumerable<Point2D> OutputCal { get; set; }
        private int BeepLeveldB { get; set; }
        private int BeepFrequencyHz { get; set; }
        private int VolumeMindB { get; set; }
        private int VolumeMaxdB { get; set; }
        private int InputModeId { get; set; }
        private int FlatBatteryBeepLeveldB { get; set; }
        private int FlatBatteryBeepFrequencyHz { get; set; }

        /// <summary>
        /// Checks each setting against a fixed range: levels 20 to 140 dB, frequencies 125 to 6000
        /// Hz and volumes -48 to 18 dB. It then checks the order of VolumeMin and VolumeMax.
        /// </summary>
        public void Validate()
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("BeepLevel", "dB", BeepLeveldB, 20, 140);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("BeepFrequency", "Hz", BeepFrequencyHz, 125, 6000);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("VolumeMin", "dB", VolumeMindB, -48, 18);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("VolumeMax", "dB", VolumeMaxdB, -48, 18);

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("FlatBatteryBeepLevel", "dB", FlatBatteryBeepLeveldB, 20, 140);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("FlatBatteryBeepFrequency", "Hz", FlatBatteryBeepFrequencyHz, 125, 6000);

            ExceptionMethods.ThrowInvalidOperationIfValuesOutOfOrder("VolumeMin", "VolumeMax", "dB", VolumeMindB, VolumeMaxdB);
        }

        public SubmitData GetSubmitData()
        {
            // Each array position is the word index that the Calc method names refer to, so the
            // entries must stay in this sequence.
            var programConfigWords = new long[]
            {
                CalcWord0BeepLevel(),
                CalcWord1BeepFrequency(),
                CalcWord2MinVolumeLevel(),
                CalcWord3MaxVolumeLevel(),
                CalcWord4InputMode(),
                CalcWord5FlatBattBeepFrequency(),
                CalcWord6FlatBattBeepLevel()
            };
            return new SubmitData(0x800081, programConfigWords);
        }

        private long CalcWord0BeepLevel()
        {
            return CalcBeepLevelWord(BeepLeveldB, BeepFrequencyHz);
        }

        private long CalcWord1BeepFrequency()
        {
            return CalcBeepFrequencyWord(BeepFrequencyHz);
        }

        /// <summary>
        /// Ceiling here and Floor for the maximum keep the encoded range inside the requested dB
        /// range. The mask keeps the low 24 bits, so negatives wrap: -6 dB gives ceiling(-65318.27)
        /// = -65318, stored as 16711898.
        /// </summary>
        private long CalcWord2MinVolumeLevel()
        {
            return (int) Math.Ceiling(65536*VolumeMindB/6.02)&0x00FFFFFF;
        }

        private long CalcWord3MaxVolumeLevel()
        {
            return (int) Math.Floor(65536*VolumeMaxdB/6.02)&0x00FFFFFF;
        }

        private long CalcWord4InputMode()
        {
            return InputModeId;
        }

        private long CalcWord5FlatBattBeepFrequency()
        {
            return CalcBeepFrequencyWord(FlatBatteryBeepFrequencyHz);
        }

        private long CalcWord6FlatBattBeepLevel()
        {
            return CalcBeepLevelWord(FlatBatteryBeepLeveldB, FlatBatteryBeepFrequencyHz);
        }

        private long CalcBeepLevelWord(int beepLevel, int beepFrequency)
        {
            var outputCal = new PointCollection(OutputCal);
            // Subtracting the calibrated output at the beep frequency turns the requested level
            // into a linear gain relative to 8388608 (2^23). For example, 94 dB against a
            // calibration of 100 dB gives 10^(-0.3) times 8388608, about 4.2 million.
            double outputCalAtBeepFreq = (double)outputCal.GetInterpolatedYValueAt(beepFrequency);
            int unboundedBeepLevelWord =
                CommonMath.StandardRound(8388608.0*Math.Pow(10.0, (beepLevel - outputCalAtBeepFreq)/20.0));
            // Only the upper end is clamped, to 8388607, the largest 24-bit signed value. A level
            // equal to the calibration would otherwise give 8388608.
            return Math.Min(8388607, unboundedBeepLevelWord);
        }

        private long CalcBeepFrequencyWord(int beepFrequency)
        {
            // Multiplies by 64 and divides by the sample rate, so 1000 Hz at 16000 Hz gives 4. At
            // that rate each step is 250 Hz, so nearby frequencies round to the same word.
            return CommonMath.StandardRound(64*beepFrequency/(double)FftBins.SampleRateHz);
        }

        /// <summary>
        /// Command id plus payload words, passed unchanged to ConnectionAgent.SendData by the
        /// submit action.
        /// </summary>
        public class SubmitData
        {
            public SubmitData(int commandId, IEnumerable<long> data)
            {
                CommandId = commandId;
                Data = data;
            }
            public int CommandId { get; private set; }
            public IEnumerable<long> Data { get; private set; }
        }
    }
}
