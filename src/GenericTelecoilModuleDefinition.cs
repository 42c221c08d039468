/*
 * Defines a telecoil input module by delegating module numbers, properties, actions and tags to a
 * SimpleInputModuleDefinition set up with record 5 and input mode 1. On top of that it adds a
 * supplied gain adjust action to the action list and reports one required calibration ID.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi
{
    internal class GenericTelecoilModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int TelecoilRecordId = 5;
        private const int TelecoilInputModeId = 1;
        /// <summary>
        /// Record ID 5 and input mode ID 1 are passed through as given.
        /// </summary>
        private readonly SimpleInputModuleDefinition simpleTelecoilModuleDefinition = new SimpleInputModuleDefinition(
            StandardPropertyItemIds.TelecoilModule, TelecoilRecordId, TelecoilInputModeId);

        public GenericTelecoilModuleDefinition(GainAdjustAction gainAdjustAction, int requiredCalId)
        {
            GainAdjustAction = gainAdjustAction;
            RequiredCalId = requiredCalId;
        }
        
        public GainAdjustAction GainAdjustAction { get; private set; }
        public int RequiredCalId { get; private set; }

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return simpleTelecoilModuleDefinition.GetConsumedModuleNumbers(firmwareInfo);
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            return simpleTelecoilModuleDefinition.CreateProperties(moduleDefinitionParams);
        }

        /// <summary>
        /// Returns the delegate's actions first and then the supplied gain adjust action. The gain
        /// adjust action carries the GainAdjustAction tag, which GetGainAdjustAction uses to find
        /// it.
        /// </summary>
        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var actions = new List<EulearAction>();
            actions.AddRange(simpleTelecoilModuleDefinition.CreateActions(moduleDefinitionParams));
            actions.Add(GainAdjustAction);
            return actions;
        }

        /// <summary>
        /// The firmware info is not consulted; the same single ID from the constructor is returned
        /// for any firmware.
        /// </summary>
        public override IEnumerable<int> GetRequiredCalibrationIds(FirmwareInfo firmwareInfo)
        {
            return new[] { RequiredCalId };
        }

        public override IEnumerable<string> GetTags()
        {
            return simpleTelecoilModuleDefinition.GetTags();
        }
    }
}
