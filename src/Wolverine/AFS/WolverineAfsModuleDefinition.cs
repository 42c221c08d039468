/*
 * Offers module number 11 only when the firmware lists that module with variant 0 and a version
 * passing IsWithin(1, 1). Every public member except GetTags repeats the IsSupported check. An
 * unsupported firmware therefore consumes no module, gets a null property group and gets no
 * actions. When the module is supported, the property factory and the submit action each receive
 * their own FftBins from firmwareInfo.CreateFftBins(). The record-data action instead takes the
 * bit-packer factory supplied in the definition parameters.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Wolverine.AFS
{
    internal class WolverineAfsModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int AfsModuleNumber = 11;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return IsSupported(firmwareInfo) ? new[] { AfsModuleNumber } : NoModulesConsumed;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsSupported(firmwareInfo))
            {
                // Callers get null here, not an empty group, when the firmware lacks a supported
                // module 11.
                return null;
            }
            return new AfsPropertyItemFactory(firmwareInfo.CreateFftBins()).CreateProperties();
        }

        private static bool IsSupported(FirmwareInfo firmwareInfo)
        {
            // A firmware with no entry for module 11 yields null and counts as unsupported, so
            // ModuleInfo is only dereferenced when an entry exists.
            var moduleInfo = firmwareInfo.GetModuleInfoIfExistsFor(AfsModuleNumber);
            if (moduleInfo == null)
            {
                return false;
            }
            return moduleInfo.ModuleIdentifier.Variant == 0 && moduleInfo.ModuleVersion.IsWithin(1, 1);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (!IsSupported(firmwareInfo))
            {
                return NoActions;
            }
            return new List<EulearAction>
            {
                new WolverineAfsRecordDataAction(moduleDefinitionParams.RecordDataBitValuePackerFactory),
                new WolverineAfsSubmitAction(firmwareInfo.CreateFftBins())
            };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.ProgramModule };
        }
    }
}
