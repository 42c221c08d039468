/*
 * Declares the MDA module: it consumes module number 1, creates a byte property sized from the
 * firmware's block count and offers read-all, get-section and write actions. All three actions are
 * built with the same block count as the property.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories;

namespace TorreVik.Eulear.EulearApi.Ezairo.MDA
{
    class EzairoMdaModuleDefinition : BaseModuleDefinitionImpl
    {
        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            return new[] { 1 };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            // Uses 48 bytes per block, which matches the 16 words of 24 bits per block that the
            // read and write commands check for.
            return new MdaPropertyItemFactory(moduleDefinitionParams.FirmwareInfo.NumMdaBlocks * 48).CreateProperties();
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            int numberOfMdaBlocks = moduleDefinitionParams.FirmwareInfo.NumMdaBlocks;
            return new List<EulearAction>
            {
                EzairoMdaReadAction.CreateReadAction(numberOfMdaBlocks),
                EzairoMdaReadAction.CreateGetSectionAction(numberOfMdaBlocks),
                new EzairoMdaWriteAction(numberOfMdaBlocks)
            };
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.TopLevelModule };
        }
    }
}
