/*
 * Checks whether a device is connected by reading one word with the identifier command and
 * comparing it with a fixed expected value. The result comes back as a boolean choice property
 * item. The action is public and has no tags.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoGetIsConnectedAction : EulearAction
    {
        private const int EzairoReadIdentifierCommand = 0x800050;
        private const int ExpectedResponse = 0x4E5034;
        
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // First() throws if the read returns no values, so an empty reply raises an exception
            // instead of giving false. Any word other than ExpectedResponse gives false.
            var isConnected = eulearActionParams.ConnectionAgent.ReadData(EzairoReadIdentifierCommand, 1).First() == ExpectedResponse;
            // The item lists every boolean choice and selects the one that matches the comparison.
            var isConnectedPropertyItem = new ChoicePropertyItem(PropertyItemIds.Framework.GetIsConnectedActionIds.Out.IsConnected, BooleanChoice.AllChoices.Cast<Choice>(), BooleanChoice.FromBool(isConnected));
            return new PropertyItem[] { isConnectedPropertyItem };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.Framework.GetIsConnectedActionIds.Action);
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
