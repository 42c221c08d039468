/*
 * Describes the ADM module for a given firmware. The module counts as present only when the
 * firmware reports module info for module 5 whose version passes IsWithin(1, 1). When it is
 * supported, it adds an empty property group, three actions and a request for calibration id 5.
 * Otherwise it adds null properties, no actions and no calibration ids.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ADM;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADM
{
    internal class WolverineAdmModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// Used both as the module number looked up in the firmware info and as the required
        /// calibration id.
        /// </summary>
        private const int WolverineAdmModuleNumber = 5;
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return NoModulesConsumed;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!IsAdmSupported(moduleDefinitionParams.FirmwareInfo))
            {
                // Unsupported firmware yields null here, while the other methods return empty
                // sets.
                return null;
            }

            return new PropertyGroup(AdmPropertyItemIds.AdmModule);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var actions = new List<EulearAction>();
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (IsAdmSupported(firmwareInfo))
            {
                actions.Add(new WolverineGenericAdmGainAdjustAction(AdmPropertyItemIds.AdmModule, firmwareInfo.SampleRateHz));
                actions.Add(new WolverineAdmLiveDisplayReadAction());
                actions.Add(new SimpleInputModeNameIdAction(AdmPropertyItemIds.AdmModule, 4));
            }
            return actions;
        }

        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            if (!IsAdmSupported(firmwareInfo))
            {
                return NoCalibrationIdsRequired;
            }
            // The gain adjust action reads calibration entry "5" from the calibration module, so
            // this request and that action's AdmCalibrationId must stay in step.
            return new[] { WolverineAdmModuleNumber };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule, StandardTags.InputModule };
        }

        private static bool IsAdmSupported(FirmwareInfo firmwareInfo)
        {
            var admModuleInfo = firmwareInfo.GetModuleInfoIfExistsFor(WolverineAdmModuleNumber, 0);
            return admModuleInfo != null && admModuleInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
