/*
 * Writes a disconnect check value to the device by folding the value into the command word itself
 * and sending it with no data words. The single numeric input is cast to int and range-checked to
 * 0 to 255 before the connection is used. The property that DoAction reads is the one that
 * CreateActionDefinition declares.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.DisconnectCheck
{
    class EzairoSetDisconnectCheckValueAction : EulearAction
    {
        private const int SetDisconnectCheckValueBaseCommand = 0x800070;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The cast to int drops any fraction toward zero, so an input of 12.7 becomes 12
            // before it is range-checked.
            int disconnectCheckValue = (int) eulearActionParams.PropertyToActOn[PropertyItemIds.DisconnectCheck.SetDisconnectCheckValueActionIds.DisconnectCheckValue].GetDecimal();
            // The limits 0 and 255 match the eight command bits that the value occupies. A value
            // outside them is rejected here, before any command is built or sent.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange(PropertyItemIds.DisconnectCheck.SetDisconnectCheckValueActionIds.DisconnectCheckValue, 
                                                                     string.Empty,
                                                                     disconnectCheckValue, 
                                                                     0, 
                                                                     255);

            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;

            // The value sent to the device is placed in bits 12 to 19 of the command. 
            int command = SetDisconnectCheckValueBaseCommand | 
                          ((disconnectCheckValue & 0xFF) << 12);
            // The base command has no bits set in positions 12 to 19, so the OR cannot collide
            // with it. For example, a value of 200 (0xC8) shifts to 0xC8000 and gives the command
            // 0x8C8070.
            connectionAgent.SendData(command, new long[0]);
            // Setting the value produces no output properties.
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // This declares the one numeric input that DoAction reads and range-checks.
            PropertyItem[] propertyItems = 
            {
                new NumericPropertyItem(PropertyItemIds.DisconnectCheck.SetDisconnectCheckValueActionIds.DisconnectCheckValue)
            };
            return new PropertyGroup(PropertyItemIds.DisconnectCheck.SetDisconnectCheckValueActionIds.Action, propertyItems);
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
