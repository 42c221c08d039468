/*
 * Declares the telecoil AGC program module for firmware that reports module 0x800 at a version
 * accepted by IsWithin(1, 1). When supported, it claims that module number and adds three actions:
 * fitting-table record, submit and read. It also supplies six defaulted properties and requires
 * calibrations 1 and 5; otherwise each method returns an empty result. It holds the fixed-point
 * format and the calibration offset that both the submit and read actions use, so values written
 * to the device and values read back are converted with the same numbers.
 */
using TorreVik.Eulear.EulearApi.History;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.Ezairo.TelecoilAGC
{
    internal class EzairoTelecoilAgcModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int ModuleIdentifier = 0x800;

        /// <summary>
        /// This is an iterator, so the support check runs only when the caller enumerates the
        /// result, not when the method is called.
        /// </summary>
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (IsTelecoilAgcSupported(firmwareInfo))
            {
                yield return ModuleIdentifier;
            }
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsTelecoilAgcSupported(moduleDefinitionParams.FirmwareInfo))
            {
                yield break;
            }
            yield return new TelecoilAgcRecordDataAction();
            yield return new TelecoilAgcSubmitAction();
            yield return new EzairoTelecoilAgcReadAction();
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (IsTelecoilAgcSupported(moduleDefinitionParams.FirmwareInfo))
            {
                // The defaults sit inside the ranges TelecoilAgcSubmitAction checks: time
                // constants of 100 and 1000 ms within 10–10000, both thresholds at 65 within
                // 30–90, and gain 15 within 0–30.
                PropertyItem[] properties =
                {
                    new ChoicePropertyItem(PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.Enabled,
                                           BooleanChoice.AllChoices, BooleanChoice.False),
                    new NumericPropertyItem(PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.RisingLevelTimeConstant_ms) { Value = 100 },
                    new NumericPropertyItem(PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.FallingLevelTimeConstant_ms) { Value = 1000 },
                    new NumericPropertyItem(PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.LowerInputThreshold_dBSPL) { Value = 65 },
                    new NumericPropertyItem(PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.UpperInputThreshold_dBSPL) { Value = 65 },
                    new NumericPropertyItem(PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.MaximumGain_dB) { Value = 15 }
                };
                return new PropertyGroup(PropertyItemIds.TelecoilAGC.TelecoilAgcPropertyItemIds.TelecoilAgcModule, properties);
            }
            return NoProperties;
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!IsTelecoilAgcSupported(firmwareInfo))
            {
                return NoCalibrationIdsRequired;
            }
            IEnumerable<int> requiredCalibrationIds = new[] { 1, 5 };
            return requiredCalibrationIds;
        }

        public override IEnumerable<string> GetTags()
        {
            yield return StandardTags.ProgramModule;
        }

        private static bool IsTelecoilAgcSupported(FirmwareInfo firmwareInfo)
        {
            FirmwareModuleInfo moduleInfo = firmwareInfo.GetModuleInfoIfExistsFor(ModuleIdentifier);
            return moduleInfo != null && moduleInfo.ModuleVersion.IsWithin(1, 1);
        }

        /// <summary>
        /// A signed format with 7 integer and 16 fractional bits, used by the submit action to
        /// encode words and by the read action to decode them.
        /// </summary>
        internal static readonly FixedPointType fixedPointType = new FixedPointType(isSigned: true, integerBits: 7, fractionalBits: 16);

        /// <summary>
        /// Returns the calibration-scheme telecoil sensitivity when the device's global telecoil
        /// calibration gain property is null, and 0 when that property holds a value. The submit
        /// action subtracts this result from both thresholds, and the read action adds it back to
        /// the measured input level.
        /// </summary>
        internal static decimal GetTelecoilGainDifference(EulearActionParams eulearActionParams)
        {
            if (eulearActionParams
                .DeviceToActOn
                .Properties[PropertyItemIds.Framework.StandardPropertyItemIds.GlobalModules]
                [PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationModule]
                [PropertyItemIds.TelecoilCalibration.TelecoilCalibrationPropertyItemIds.TelecoilCalibrationGain]
                .IsNull())
            {
                var parameters = eulearActionParams.GetCalibrationPropertyGroup();
                decimal telecoilTransducerSensitivity = parameters[
                    PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.TelecoilSensitivity_dB].GetDecimal();

                return telecoilTransducerSensitivity;
            }

            return 0;
        }
    }
}
