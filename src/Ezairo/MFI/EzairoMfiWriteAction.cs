/*
 * Validates the MFI settings held under the global modules property and writes them to the device
 * as a fixed 16-word block starting at block 0. Validation runs before any data is built, so a
 * value out of range throws before anything is sent. Booleans become 0 or 1, and numeric values
 * are cast or mapped through EzairoMfiCommon into fixed word positions.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.MFI
{
    class EzairoMfiWriteAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            PropertyItem mfiModule = eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.GlobalModules][MfiPropertyItemIds.MfiModule];
            ValidateMfiData(mfiModule);

            IEnumerable<long> submitData = GetSubmitData(mfiModule);
            EzairoMfiCommon.CreateBlockReaderWriter(eulearActionParams).Write(0, submitData);

            return EmptyActionResult;
        }

        /// <summary>
        /// Checks each setting against its allowed range and throws InvalidOperationException on
        /// the first one outside it.
        /// </summary>
        internal static void ValidateMfiData(PropertyItem mfiModule)
        {
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(MfiPropertyItemIds.PairingVersionIdentifierPart1, string.Empty, mfiModule[MfiPropertyItemIds.PairingVersionIdentifierPart1].AsNumeric().Value, 0, 255);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(MfiPropertyItemIds.PairingVersionIdentifierPart2, string.Empty, mfiModule[MfiPropertyItemIds.PairingVersionIdentifierPart2].AsNumeric().Value, 0, 65535);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(MfiPropertyItemIds.StreamingDefaultMicLevel_dB, string.Empty, mfiModule[MfiPropertyItemIds.StreamingDefaultMicLevel_dB].AsNumeric().Value, -6, 0);

            bool micMixAttenuationEnabled = mfiModule[MfiPropertyItemIds.MicMixAttenuationEnabled].AsBool();
            // The mic mix attenuation is checked only when enabled, because GetSubmitData sends 0
            // in its place otherwise.
            if (micMixAttenuationEnabled)
            {
                ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(MfiPropertyItemIds.StreamingInputMicMixAttenuation_dB, string.Empty, mfiModule[MfiPropertyItemIds.StreamingInputMicMixAttenuation_dB].AsNumeric().Value, -21, 0);
            }

            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(MfiPropertyItemIds.StreamingPhoneCallProgramIndex, string.Empty, mfiModule[MfiPropertyItemIds.StreamingPhoneCallProgramIndex].AsNumeric().Value, 1, 7);
        }

        internal IEnumerable<long> GetSubmitData(PropertyItem mfiModule)
        {
            // When attenuation is disabled, the stored dB value is ignored and 0 is sent.
            long micMixSetting = mfiModule[MfiPropertyItemIds.MicMixAttenuationEnabled].AsBool() ? EzairoMfiCommon.GetMicMixSettingFromMicAttenuationDb(mfiModule[MfiPropertyItemIds.StreamingInputMicMixAttenuation_dB].AsNumeric().Value) : 0;
            long binauralDeviceSideAsLong = EzairoMfiCommon.GetValueForChoice((DeviceSideChoice) mfiModule[MfiPropertyItemIds.DeviceSide].AsChoice().Value);
            // The secondary side is the counterpart of the binaural side: 2 gives 3, and any other
            // value gives 2.
            long secondaryDeviceSideAsLong = binauralDeviceSideAsLong == 2L ? 3L : 2L;

            // Word positions are fixed and total 16: three flags, two pairing parts, two sides,
            // the mic level index, the mic mix setting, the constant 0x06, the phone call program
            // index and five zero words. The casts truncate any fractional numeric values.
            return new long[]{
                mfiModule[MfiPropertyItemIds.Enabled].AsBool() ? 1L : 0L,
                mfiModule[MfiPropertyItemIds.BinauralProgramSyncEnabled].AsBool() ? 1L : 0L,
                mfiModule[MfiPropertyItemIds.BinauralVolumeSyncEnabled].AsBool() ? 1L : 0L,
                (long)mfiModule[MfiPropertyItemIds.PairingVersionIdentifierPart1].AsNumeric().Value,
                (long)mfiModule[MfiPropertyItemIds.PairingVersionIdentifierPart2].AsNumeric().Value,
                binauralDeviceSideAsLong,
                secondaryDeviceSideAsLong,
                EzairoMfiCommon.MicLevelToIndex(mfiModule[MfiPropertyItemIds.StreamingDefaultMicLevel_dB].AsNumeric().Value),
                micMixSetting,
                0x06L,
                (long)mfiModule[MfiPropertyItemIds.StreamingPhoneCallProgramIndex].AsNumeric().Value,
                0x00L, 0x00L, 0x00L, 0x00L, 0x00L
            };
        }

        /// <summary>
        /// The action takes no inputs beyond the device's stored MFI settings.
        /// </summary>
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(MfiWriteActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

    }
}
