/*
 * Holds the TuneAlerts module key, the event keys, and the item keys used beside them. Per-program
 * event keys are built on demand by Program rather than stored as fields. Every other member is a
 * static readonly string.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts
{
    public static class TuneAlertsPropertyItemIds
    {
        /// <summary>
        /// Appends the index in decimal to "Program", so 0 gives Program0 and 12 gives Program12.
        /// No range check is made, and VoicePromptsPropertyItemIds.Program builds the same text.
        /// </summary>
        public static string Program(int programIndex)
        {
            return @"Program" + programIndex;
        }

        public static readonly string TuneAlertsModule = @"TuneAlertsModule";
        public static readonly string LowBatteryWarning = @"LowBatteryWarning";
        public static readonly string BatteryDead = @"BatteryDead";
        public static readonly string TelecoilTone = @"TelecoilTone";
        public static readonly string PowerupDelay = @"PowerupDelay";
        public static readonly string PowerupRamp = @"PowerupRamp";
        public static readonly string Volume = @"Volume";
        public static readonly string VolumeUp = @"VolumeUp";
        public static readonly string VolumeDown = @"VolumeDown";
        public static readonly string VolumeMin = @"VolumeMin";
        public static readonly string VolumeMax = @"VolumeMax";
        public static readonly string Standby = @"Standby";
        /// <summary>
        /// These four event keys are internal, so code outside this assembly cannot reach them
        /// through this class.
        /// </summary>
        internal static readonly string BleRinging = @"BleRinging";
        internal static readonly string BleOnConnected = @"BleOnConnected";
        internal static readonly string BleOnDisconnected = @"BleOnDisconnected";
        internal static readonly string BleOnLinkLoss = @"BleOnLinkLoss";

        /// <summary>
        /// Enabled, CustomId, Notes and InjectAtInput sit in the same class as the event keys but
        /// are separate strings. Enabled has the same text as other modules' Enabled keys.
        /// </summary>
        public static readonly string Enabled = @"Enabled";
        public static readonly string CustomId = @"CustomId";
        public static readonly string Notes = @"Notes";
        public static readonly string InjectAtInput = @"InjectAtInput";
    }
}
