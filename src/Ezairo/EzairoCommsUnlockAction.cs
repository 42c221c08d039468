/*
 * Unlocks device communications by sending a single unlock word and then proving the unlock worked
 * with a probe read. The probe reads from the firmware configuration table, and if that read
 * raises a DspCommunicationsException, the failure is reported through the inherited exception
 * helper. No property items are produced.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi.Ezairo
{
    internal class EzairoCommsUnlockAction : CommsUnlockAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // The send must come first: the probe read below only tells us something once the
            // unlock word has been delivered.
            SendCommsUnlockCommand(eulearActionParams);
            ThrowIfUnlockCommsFailed(eulearActionParams);
            // The action has no outputs, so it returns an empty array rather than null.
            return new PropertyItem[0];
        }

        private static void SendCommsUnlockCommand(EulearActionParams eulearActionParams)
        {
            // The payload is exactly one word, whose value comes from the inherited
            // GetCommsUnlockCode.
            var dataToSend = new [] { GetCommsUnlockCode(eulearActionParams) };
            eulearActionParams.ConnectionAgent.SendData(0x800030, dataToSend);
        }

        private static void ThrowIfUnlockCommsFailed(EulearActionParams eulearActionParams)
        {
            try
            {
                // A zero-count read of the firmware table's first block is used only as a probe.
                // The values read are ignored; only whether the read raises an exception matters.
                eulearActionParams.ConnectionAgent.ReadData(EzairoFirmwareTableInterpreter.BaseReadFirmwareConfigCommand, 0);
            }
            catch (DspCommunicationsException)
            {
                ThrowCommsUnlockFailException(eulearActionParams);
            }
        }
    }
}
