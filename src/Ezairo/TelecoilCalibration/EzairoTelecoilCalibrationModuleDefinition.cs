/*
 * Registers the telecoil calibration module with the framework. Each firmware-dependent member
 * first asks IsModuleSupported, which needs the firmware to report module 0x0801 at version 1.
 * Only then does it offer the read and write actions, a property group with one gain item,
 * required calibration id 5 and the consumed module number. Otherwise it returns the empty action
 * or property result, or an empty sequence. The global-module tag is returned whatever the
 * firmware.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Ezairo.TelecoilCalibration
{
    internal class EzairoTelecoilCalibrationModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int ModuleIdentifier = 0x0801;

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (IsModuleSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return new EulearAction[] {new EzairoTelecoilCalibrationReadAction(), new EzairoTelecoilCalibrationWriteAction()};
            }
            return NoActions;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (IsModuleSupported(moduleDefinitionParams.FirmwareInfo))
            {
                // Defaults to 20 until the read action replaces it with the value held on the
                // device; 20 lies inside the ±30 dB range the write action accepts.
                var gainPropertyItem = new NumericPropertyItem(PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationGain)
                {
                    Value = 20
                };
                return new PropertyGroup(PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationModule, new PropertyItem[] {gainPropertyItem});
            }
            return NoProperties;
        }

        public override IEnumerable<string> GetTags()
        {
            yield return StandardTags.GlobalModule;
        }

        /// <summary>
        /// This is an iterator method, so the support check runs only when the caller enumerates
        /// the result; the same holds for GetConsumedModuleNumbers.
        /// </summary>
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (IsModuleSupported(firmwareInfo))
            {
                yield return 5;
            }
        }

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (IsModuleSupported(firmwareInfo))
            {
                yield return ModuleIdentifier;
            }
        }

        internal static bool IsModuleSupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo telecoilCalibrationModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(ModuleIdentifier, 0);
            // An absent module gives null and so false rather than an exception; IsWithin(1, 1)
            // admits version 1 only.
            return telecoilCalibrationModuleInfo != null && telecoilCalibrationModuleInfo.ModuleVersion.IsWithin(1 /*min*/, 1 /*max*/);
        }
    }
}
