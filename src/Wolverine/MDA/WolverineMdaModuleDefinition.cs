/*
 * Defines the top-level MDA module. It consumes module 1 for every firmware, sizes the MDA
 * property at 32 bytes per block reported by the firmware, and adds read and write actions for
 * that many blocks.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Wolverine.MDA
{
    internal class WolverineMdaModuleDefinition : BaseModuleDefinitionImpl
    {
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return new[] {1};
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Example: 4 blocks give a 128-byte property, the exact length the write action later
            // demands.
            MdaPropertyItemFactory propertyFactory
                = new MdaPropertyItemFactory(moduleDefinitionParams.FirmwareInfo.NumMdaBlocks * 32);

            return propertyFactory.CreateProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            int numMdaBlocks = moduleDefinitionParams.FirmwareInfo.NumMdaBlocks;
            return new List<EulearAction>
            {
                new WolverineMdaReadAction(numMdaBlocks),
                new WolverineMdaWriteAction(numMdaBlocks)
            };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] {StandardTags.TopLevelModule};
        }
    }
}
