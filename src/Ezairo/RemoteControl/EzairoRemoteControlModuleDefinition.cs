/*
 * Registers the remote-control module (module number 0x37) for firmware that reports a matching
 * version of it. The same support check runs for each of the three hooks. When it fails, the
 * module claims no module numbers, gives null instead of a property group, and returns an empty
 * action list. When it passes, the module claims its number, gives an empty group, and offers a
 * read action and two request actions.
 */
using TorreVik.Eulear.EulearApi.Ezairo;
using TorreVik.Eulear.EulearApi.Ezairo.RemoteControl;

namespace TorreVik.Eulear.EulearApi.Ezairo.RemoteControl
{
    using System.Collections.Generic;
    using PropertyItems;
    using PropertyItems.PropertyItemIds.RemoteControl;

    /// <summary>
    /// Module Id 0x37
    /// </summary>
    internal class EzairoRemoteControlModuleDefinition : BaseModuleDefinitionImpl
    {
        /// <summary>
        /// The number that is claimed, and also the key used to look the module up in the firmware
        /// info.
        /// </summary>
        private const int EzairoRemoteControlModuleNumber = 0x37;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            if (!RemoteControlSupported(firmwareInfo))
            {
                return NoModulesConsumed;
            }

            IEnumerable<int> result = new[] { EzairoRemoteControlModuleNumber };
            return result;
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            if (!RemoteControlSupported(moduleDefinitionParams.FirmwareInfo))
            {
                // This returns null, where the rocker-switch definition returns NoProperties, so
                // callers of CreateProperties must handle a null group.
                return null;
            }
            // The group has no children, because remote-control values come back from the read
            // action's result and are not kept as device properties.
            return new PropertyGroup(RemoteControlPropertyItemIds.RemoteControlModule);
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var actions = new List<EulearAction>();
            // The list is always created, so unsupported firmware gets an empty list and never
            // null.
            if (RemoteControlSupported(moduleDefinitionParams.FirmwareInfo))
            {
                actions.Add(new EzairoRemoteControlReadAction());
                actions.Add(new EzairoRemoteControlRequestProgramAction());
                actions.Add(new EzairoRemoteControlRequestVolumeAction());
            }

            return actions;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.TopLevelModule };
        }

        /// <summary>
        /// Every hook depends on this check. The module must exist at index 0 and its version must
        /// pass IsWithin(1, 1).
        /// </summary>
        private static bool RemoteControlSupported(FirmwareInfo firmwareInfo)
        {
            var module = firmwareInfo.GetModuleInfoIfExistsFor(EzairoRemoteControlModuleNumber, 0);
            return module != null && module.ModuleVersion.IsWithin(1, 1);
        }
    }
}
