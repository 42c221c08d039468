/*
 * Holds the string keys for the MFI module and its items, one static readonly field each. Enabled
 * has the same text as the Enabled keys of other modules.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI
{
    public static class MfiPropertyItemIds
    {
        public static readonly string MfiModule = @"MfiModule";
        public static readonly string Enabled = @"Enabled";
        public static readonly string BinauralProgramSyncEnabled = @"BinauralProgramSyncEnabled";
        public static readonly string BinauralVolumeSyncEnabled = @"BinauralVolumeSyncEnabled";
        /// <summary>
        /// The pairing version identifier is split across two keys, Part1 and Part2, and each is
        /// its own string.
        /// </summary>
        public static readonly string PairingVersionIdentifierPart1 = @"PairingVersionIdentifierPart1";
        public static readonly string PairingVersionIdentifierPart2 = @"PairingVersionIdentifierPart2";
        public static readonly string DeviceSide = @"DeviceSide";
        /// <summary>
        /// The _dB tails on the two streaming level keys are part of their text.
        /// </summary>
        public static readonly string StreamingDefaultMicLevel_dB = @"StreamingDefaultMicLevel_dB";
        public static readonly string StreamingInputMicMixAttenuation_dB = @"StreamingInputMicMixAttenuation_dB";
        public static readonly string MicMixAttenuationEnabled = @"MicMixAttenuationEnabled";
        public static readonly string StreamingPhoneCallProgramIndex = @"StreamingPhoneCallProgramIndex";
    }
}
