namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    using System;

    using TorreVik.Eulear.Utilities;

    using static TorreVik.Eulear.Utilities.ExceptionMethods;

    /// <summary>
    /// Conducts VoicePrompts volume validations and calculations.
    /// </summary>
    internal class EzairoVoicePromptsVar1VolumeCalculator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoVoicePromptsVar1VolumeCalculator"/> class.
        /// </summary>
        /// <param name="volume">VoicePrompts event volume.</param>
        /// <param name="isInputInject">Indicates if voice prompts are injected at the instrument input.</param>
        /// <param name="averageInputCal">The average of all points in the input calibration.</param>
        public EzairoVoicePromptsVar1VolumeCalculator(int volume, bool isInputInject, decimal averageInputCal)
        {
            this.Volume = volume;
            this.IsInputInject = isInputInject;
            this.AverageInputCal = averageInputCal;
        }

        private int Volume { get; set; }
        private bool IsInputInject { get; set; }
        private decimal AverageInputCal { get; set; }

        /// <summary>
        /// Validates VoicePrompts volume to be valid according to it's provided ranges.
        /// </summary>
        /// <param name="eventName">VoicePrompts event name.</param>
        public void Validate(string eventName)
        {
            // Input injection and output injection use different units, so each has its own range:
            // 40 to 90 dBSPL, or -100 to 18 dBFS.
            if (this.IsInputInject) 
            {
                ThrowInvalidOperationIfValueOutOfRange("VoicePrompts '" + eventName + "' Volume", "dBSPL", this.Volume, 40, 90);
            }   
            else 
            {
                ThrowInvalidOperationIfValueOutOfRange("VoicePrompts '" + eventName + "' Volume", "dBFS", this.Volume, -100, 18);
            }
        }

        /// <summary>
        /// Calculates the VoicePrompts Volume word.
        /// </summary>
        /// <returns>VoicePrompts Volume Word.</returns>
        public long CalculateVolumeWord()
        {
            var volume = (double)this.Volume;
            if (this.IsInputInject)
            {
                // Input-injected volumes are given in dBSPL, so the average input calibration and
                // the 48.16 offset are added to bring them onto the same scale as the dBFS path
                // before the conversion below.
                volume += (double)this.AverageInputCal + 48.16; //48.16 is max dBSPL of output limiter
            }

            // 18 dB maps to full scale, 8388608, which is then clamped to 8388607. For example, 12
            // dBFS gives 8388608 * 10^(-6/20), about 4.2 million.
            return (long)Math.Min(
                8388607, //max output limiter - 1
                CommonMath.StandardRound((double)8388608 * Math.Pow(10d, (volume - 18) / 20d))
            );
        }
    }
}
