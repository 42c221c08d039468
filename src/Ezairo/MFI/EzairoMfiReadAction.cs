/*
 * Reads the MFI words from the device and copies them into the device's MFI property group.
 * DoAction fetches the words through the shared block reader/writer, finds the MFI module under
 * the device's global modules, and passes both to SetReadValuesIntoProperties. That method decodes
 * each word with the EzairoMfiCommon converters and updates the module's properties in place. The
 * only item returned is a new Bluetooth platform firmware version item built from one of the
 * words.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.MFI
{
    internal class EzairoMfiReadAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            IEnumerable<long> readValues = EzairoMfiCommon.CreateBlockReaderWriter(eulearActionParams).Read(0, 2);

            PropertyItem mfiModule = eulearActionParams.DeviceToActOn.Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules][PropertyItemIds.MFI.MfiPropertyItemIds.MfiModule];

            return SetReadValuesIntoProperties(mfiModule, readValues);
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.MFI.MfiReadActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Needs at least 17 words because word 16 is read. A shorter sequence throws from the list
        /// indexer after the earlier properties have already been set. Words 6, 9 and 11 to 15 are
        /// not used here.
        /// </summary>
        internal IEnumerable<PropertyItem> SetReadValuesIntoProperties(PropertyItem mfiModule, IEnumerable<long> readValues)
        {
            var readValueList = readValues.ToList();
            //Order Read Values should match the list of words in MIS Doc
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.Enabled].SetBool(0 != readValueList[0]);
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.BinauralProgramSyncEnabled].SetBool(0 != readValueList[1]);
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.BinauralVolumeSyncEnabled].SetBool(0 != readValueList[2]);
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.PairingVersionIdentifierPart1].SetDecimal(readValueList[3]);
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.PairingVersionIdentifierPart2].SetDecimal(readValueList[4]);
            // A side word other than 2 or 3 throws, leaving the three flags and two pairing parts
            // already updated and the later properties unchanged.
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.DeviceSide].SetByChoice(EzairoMfiCommon.GetChoiceForValue(readValueList[5]));
            // Word 7 is a mic-level index; for example, 6 becomes 0 dB.
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.StreamingDefaultMicLevel_dB].SetDecimal(EzairoMfiCommon.IndexToMicLeveldb(readValueList[7]));
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.StreamingInputMicMixAttenuation_dB].SetDecimal(EzairoMfiCommon.GetMicAttenuationDbFromMicMixSetting(readValueList[8]));
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.StreamingPhoneCallProgramIndex].SetDecimal(readValueList[10]);

            // Derived rather than read, so it must stay after the attenuation line above. The flag
            // is False only when attenuation is below -20 dB, which among table settings means
            // only 0x00 at -21 dB. Setting 0x01 at -20 dB and unknown settings, which read as 0
            // dB, both give True.
            mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.MicMixAttenuationEnabled].SetBool((mfiModule[PropertyItemIds.MFI.MfiPropertyItemIds.StreamingInputMicMixAttenuation_dB].AsNumeric().Value < -20 ? 0 : 1) != 0);

            var bluetoothVersion = new VersionPropertyItem(PropertyItemIds.MFI.MfiReadActionIds.Out.BluetoothPlatformFirmwareVersion).SetVersion(readValueList[16]);
            return new[] { bluetoothVersion };
        }
    }
}
