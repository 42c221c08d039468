/*
 * One class serves two actions, chosen by the factory methods. Read-all fetches every block from
 * block 0 and replaces the device's MDA byte property in place. Get-section reads the single block
 * named by the action's index input and returns its 48 bytes as an output property, leaving the
 * device property unchanged.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.MDA
{
    class EzairoMdaReadAction : EulearAction
    {
        public static EzairoMdaReadAction CreateReadAction(int numberOfMdaBlocks)
        {
            return new EzairoMdaReadAction(numberOfMdaBlocks, true);
        }

        public static EzairoMdaReadAction CreateGetSectionAction(int numberOfMdaBlocks)
        {
            return new EzairoMdaReadAction(numberOfMdaBlocks, false);
        }

        private EzairoMdaReadAction(int numberOfMdaBlocks, bool isReadAllAction)
        {
            NumberOfMdaBlocks = numberOfMdaBlocks;
            IsReadAllAction = isReadAllAction;
        }

        public int NumberOfMdaBlocks { get; }
        private bool IsReadAllAction { get; }
        /// <summary>
        /// The get-section action always reads exactly one block.
        /// </summary>
        private int BlockCountToRead => IsReadAllAction ? NumberOfMdaBlocks : 1;

        private int GetStartBlockIndex(EulearActionParams eulearActionParams)
        {
            if (IsReadAllAction)
            {
                return 0;
            }

            // The index comes from the action's own input property, defined in
            // CreateActionDefinition.
            decimal sectionIndex = eulearActionParams.PropertyToActOn[MdaGetSectionActionIds.SectionToGetIndex].GetDecimal();
            // Sections are the blocks 0 to NumberOfMdaBlocks - 1.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(MdaGetSectionActionIds.SectionToGetIndex, "", sectionIndex, 0, NumberOfMdaBlocks - 1);
            // The cast truncates a fractional index toward zero; for example, 2.7 reads block 2.
            return (int)sectionIndex;
        }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            int startBlockIndex = GetStartBlockIndex(eulearActionParams);
            var mdaAcquireCommand = new EzairoMdaAcquireCommand(BlockCountToRead);
            // Reads BlockCountToRead blocks starting at the start index. CreateAcquiredProperties
            // then requires exactly 16 words per block.
            IEnumerable<long> acquiredData = EzairoMdaCommon.CreateBlockReaderWriter(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories).Read(startBlockIndex, mdaAcquireCommand.NumberOfMdaBlocks);
            IEnumerable<byte> acquiredProperties = mdaAcquireCommand.CreateAcquiredProperties(acquiredData);

            if (IsReadAllAction)
            {
                var mdaModule = eulearActionParams.DeviceToActOn.Properties[MdaPropertyItemIds.MdaModule][MdaPropertyItemIds.MdaData].AsBytes();
                var mdaData = mdaModule.Values;
                // Refills the existing byte list rather than replacing it, so the property object
                // keeps its identity. Read-all returns no output items.
                mdaData.Clear();
                mdaData.AddRange(acquiredProperties);
                return new PropertyItem[0];
            }

            PropertyItem[] propertyItems = new PropertyItem[]
            {
                new BytesPropertyItem(MdaGetSectionActionIds.Out.MdaSection, acquiredProperties) 
            };
            return propertyItems;
        }

        /// <summary>
        /// Only the get-section definition declares the numeric index input that GetStartBlockIndex
        /// reads.
        /// </summary>
        public override PropertyGroup CreateActionDefinition()
        {
            if (IsReadAllAction)
            {
                return new PropertyGroup(MdaReadActionIds.Action);
            }

            return new PropertyGroup(MdaGetSectionActionIds.Action, new[]
            {
                new NumericPropertyItem(MdaGetSectionActionIds.SectionToGetIndex)
            });
        }

        public override bool IsPublic()
        {
            return true;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }
    }
}
