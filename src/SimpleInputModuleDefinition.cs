/*
 * Defines an input module that claims module number 1 whatever the firmware, exposes an empty
 * property group under its id, and contributes two actions built from that id: a record action
 * keyed by the record id and an input mode action returning a fixed input mode id.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Simple input module definition that has a modulenumber 1 and that does not depend on levels of other modules
    /// </summary>
    internal class SimpleInputModuleDefinition : BaseModuleDefinitionImpl
    {
        public SimpleInputModuleDefinition(string inputModulePropertyItemId, int recordId, int inputModeId)
        {
            this.InputModulePropertyItemId = inputModulePropertyItemId;
            this.RecordId = recordId;
            this.InputModeId = inputModeId;
        }

        public string InputModulePropertyItemId { get; private set; }

        public int RecordId { get; private set; }

        public int InputModeId { get; private set; }

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            // firmwareInfo is ignored; the same single number is returned for every firmware.
            return new[] {1};
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            return new PropertyGroup(InputModulePropertyItemId);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Both actions share InputModulePropertyItemId, which ties the record and the input
            // mode to this module's choice.
            return new EulearAction[] {
                new SimpleInputModuleRecordDataAction(InputModulePropertyItemId, RecordId),
                new SimpleInputModeNameIdAction(InputModulePropertyItemId, InputModeId)
            };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.InputModule };
        }
    }
}
