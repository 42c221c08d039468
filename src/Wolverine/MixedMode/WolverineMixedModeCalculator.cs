/*
 * Turns mixed-mode settings into a command ID and data words. Validate checks the mic input scale,
 * and GetSubmitCommandData produces command 111 with an enabled word and, only when enabled, a mic
 * gain word. GetSubmitCommandData does not call Validate itself, so callers that need the checks
 * must call Validate first.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.MixedMode
{
    using System;
    using System.Collections.Generic;
    using Utilities;

    internal class WolverineMixedModeCalculator
    {
        private const int WolverineMixedModeSubmitCommandId = 111;

        public WolverineMixedModeCalculator(bool enabled, decimal micInputScale, decimal telecoilSensitivity)
        {
            Enabled = enabled;
            MicInputScale = micInputScale;
            TelecoilSensitivity = telecoilSensitivity;
        }

        private bool Enabled { get; set; }
        private decimal MicInputScale { get; set; }
        private decimal TelecoilSensitivity { get; set; }

        public void Validate()
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(nameof(MicInputScale), "dB", MicInputScale, -20, 20);
            // Equal values are allowed, which keeps the gain ratio computed in GetMicGainWord at
            // most 1.
            if (MicInputScale > TelecoilSensitivity)
            {
                throw new InvalidOperationException($"Invalid value for MicInputScale: {MicInputScale} dB. MicInputScale must be less than TelecoilSensitivity ({TelecoilSensitivity} dB)");
            }
        }

        public MixedModeCommandData GetSubmitCommandData()
        {
            var submitWords = new List<long>
            {
                GetEnabledWord()
            };

            if (Enabled)
            {
                submitWords.Add(GetMicGainWord());
            }

            return new MixedModeCommandData(WolverineMixedModeSubmitCommandId, submitWords);
        }

        private long GetEnabledWord()
        {
            return Enabled ? 1 : 0;
        }

        private long GetMicGainWord()
        {
            // Converts the dB difference to a linear ratio scaled by 524288, then clips it to
            // 0..524287. A difference of -20 dB gives 52428.8, which rounds to 52429. Equal values
            // give 524288, which is clipped to 524287.
            return (long)CommonMath.ClipToLimits((decimal)CommonMath.StandardRound(524288d * Math.Pow(10d, (double)(MicInputScale - TelecoilSensitivity) / 20d)), 0, 524287);
        }

        public class MixedModeCommandData
        {
            public MixedModeCommandData(int commandId, IEnumerable<long> dataWords)
            {
                CommandId = commandId;
                DataWords = dataWords;
            }

            public int CommandId { get; private set; }
            public IEnumerable<long> DataWords { get; private set; }
        }
    }
}
