/*
 * Reads one word at offset 0 through a reader/writer built from the ReadState and WriteState
 * subcommands. It then finds the BleModuleStateChoice whose Value equals that word and stores it
 * on the module's ModuleState property.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Ezairo.BleUtilities
{
    internal class BleModuleStateReadAction : BleUtilitiesAction
    {
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.BleUtilities.ReadBleModuleStateActionIds.Action);
        }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var blockReaderWriter = CreateBlockReaderWriter(eulearActionParams, Subcommand.ReadState, Subcommand.WriteState);
            var moduleStateWord = blockReaderWriter.Read(0, 1).First();
            // First throws InvalidOperationException when no choice matches the word, so an
            // unknown state value fails the action instead of leaving the property unchanged.
            var moduleState = BleModuleStateChoice.AllChoices.First(c => c.Value == moduleStateWord);
            GetModule(eulearActionParams)[PropertyItemIds.BleUtilities.BleUtilitiesPropertyItemIds.ModuleState].SetByChoice(moduleState);

            return EulearAction.EmptyActionResult;
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }
    }
}
