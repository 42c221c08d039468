/*
 * Gathers the string keys for calibration scheme 2 items, with one static readonly string per key.
 * Because the fields are readonly rather than const, they are set at run time and cannot be used
 * as switch case labels.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
    public static class CalibrationScheme2PropertyItemIds
    {
        /// <summary>
        /// Takes its value from StandardPropertyItemIds rather than from a literal, so the two
        /// always match. Reading it first runs that class's static initializer.
        /// </summary>
        public static readonly string CalibrationModule = StandardPropertyItemIds.CalibrationModule;

        /// <summary>
        /// The trailing unit tag, such as _dB or _us, is part of the key text, so renaming it
        /// changes the key itself.
        /// </summary>
        public static readonly string FrontInput_dB = @"FrontInput_dB";
        public static readonly string RearInput_dB = @"RearInput_dB";
        public static readonly string Output_dB = @"Output_dB";
        public static readonly string MicDelay_us = @"MicDelay_us";
        public static readonly string TelecoilSensitivity_dB = @"TelecoilSensitivity_dB";
        public static readonly string DaiSensitivity_dB = @"DaiSensitivity_dB";
        public static readonly string FbcBulkDelay_us = @"FbcBulkDelay_us";
        public static readonly string DigitalAudioSensitivity_dB = @"DigitalAudioSensitivity_dB";
        public static readonly string FrequencyDependentRearInput_dB = @"FrequencyDependentRearInput_dB";
        /// <summary>
        /// The lower and upper bound keys are two independent strings, and nothing here links their
        /// values.
        /// </summary>
        public static readonly string CalibrationLowerBound_Hz = @"CalibrationLowerBound_Hz";
        public static readonly string CalibrationUpperBound_Hz = @"CalibrationUpperBound_Hz";
    }
}
