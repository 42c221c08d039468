/*
 * Reads the device's disconnect check value with one read command and returns it as a single
 * numeric output property. The action takes no inputs, so its definition is an empty property
 * group, and it carries no tags.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Ezairo.DisconnectCheck
{
    class EzairoGetDisconnectCheckValueAction : EulearAction
    {
        const int ReadDisconnectCheckValueCommand = 0x800080;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;

            // The disconnect check value is held in bits 12 to 19 of the first response word.
            long firstResponseWord = connectionAgent.ReadData(ReadDisconnectCheckValueCommand, -1).First();
            // Shifting right by 12 and masking with 0xFF keeps eight bits, so the result is always
            // 0 to 255. For example, a first word of 0x0AB123 shifts to 0x0AB and masks to 0xAB,
            // which is 171.
            long disconnectCheckValue = (firstResponseWord >> 12) & 0xFF;

            var propertyItems = new[]
                                {
                                    new NumericPropertyItem(PropertyItemIds.DisconnectCheck.GetDisconnectCheckValueActionIds.Out.DisconnectCheckValue)
                                    {
                                        Value = disconnectCheckValue
                                    }
                                };
            // The result always holds exactly one item, the decoded value.
            return propertyItems;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(PropertyItemIds.DisconnectCheck.GetDisconnectCheckValueActionIds.Action);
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
