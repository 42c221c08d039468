/*
 * Writes the device's whole MDA byte property back, starting at block 0. CreateDataToSubmit throws
 * on a wrong byte count before Write is called, so a wrong length sends nothing.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;

namespace TorreVik.Eulear.EulearApi.Ezairo.MDA
{
    class EzairoMdaWriteAction : EulearAction
    {
        public EzairoMdaWriteAction(int numberOfMdaBlocks)
        {
            NumberOfMdaBlocks = numberOfMdaBlocks;
        }

        public int NumberOfMdaBlocks { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The byte count of this property must equal NumberOfMdaBlocks * 48, or the submit
            // command throws.
            ICollection<byte> bytes = eulearActionParams.DeviceToActOn.Properties[MdaPropertyItemIds.MdaModule][MdaPropertyItemIds.MdaData].AsBytes().Values;

            var command = new EzairoMdaSubmitCommand(NumberOfMdaBlocks, bytes);

            // The write always starts at block 0 and covers every block, from the property's full
            // contents.
            EzairoMdaCommon.CreateBlockReaderWriter(eulearActionParams.ConnectionAgent, eulearActionParams.CommandHistories).Write(0, command.CreateDataToSubmit());

            return new PropertyItem[0];
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(MdaWriteActionIds.Action);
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
