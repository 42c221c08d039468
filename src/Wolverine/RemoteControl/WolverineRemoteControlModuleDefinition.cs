/*
 * Describes the remote control module, which is active only when the firmware reports module 41
 * with a version accepted by IsWithin(1, 1). Every firmware-dependent override repeats that check.
 * An unsupported firmware therefore gets no consumed modules, null properties and an empty action
 * list. A supported one gets module 41, the remote control property group, and the read and
 * program-and-volume actions. The tags mark it as a top-level module whatever the firmware.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.RemoteControl
{
    using System.Collections.Generic;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using PropertyItems.PropertyItemIds.RemoteControl;

    internal class WolverineRemoteControlModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int WolverineRemoteControlModuleNumber = 41;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!IsRemoteControlSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> moduleNumbers = new[] { WolverineRemoteControlModuleNumber };
            return moduleNumbers;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (IsRemoteControlSupported(moduleDefinitionParams.FirmwareInfo))
            {
                return new PropertyGroup(RemoteControlPropertyItemIds.RemoteControlModule);
            }

            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var actions = new List<EulearAction>();

            if (IsRemoteControlSupported(moduleDefinitionParams.FirmwareInfo))
            {
                actions.Add(new WolverineRemoteControlReadAction());
                actions.Add(new WolverineRemoteControlRequestProgramVolumeAction());
            }

            return actions;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.TopLevelModule };
        }

        private static bool IsRemoteControlSupported(FirmwareInfo firmwareInfo)
        {
            var remoteControlInfo = firmwareInfo.GetModuleInfoIfExistsFor(WolverineRemoteControlModuleNumber);
            // A missing module entry returns false before the version is looked at, so
            // ModuleVersion is never read on null.
            return remoteControlInfo != null && remoteControlInfo.ModuleVersion.IsWithin(1, 1);
        }
    }
}
