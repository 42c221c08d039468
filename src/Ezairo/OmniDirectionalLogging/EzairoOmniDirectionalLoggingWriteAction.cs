/*
 * Writes the omni/directional logging settings from the module's properties to the device.
 * GetSubmitCommandData reads Enabled, OmniCount and DirectionalCount, range-checks both counts and
 * packs them with the enabled flag into three longs. DoAction sends those longs under the write
 * command, sized to 16 values with zero fill.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.OmniDirectionalLogging;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.OmniDirectionalLogging
{
    internal class EzairoOmniDirectionalLoggingWriteAction : EulearAction
    {
        private const int EzairoOmniDirectionalLoggingWriteCommandId = 0x800242;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandData data = GetSubmitCommandData(eulearActionParams);
            // With 0L as the fill, the three data values are followed by zeros up to 16 values,
            // for example 1, 7, 30, 0, …, 0.
            connectionAgent.SendData(data.CommandId, data.Data.PadOrTruncate(16, 0L));
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return
                new PropertyGroup(OmniDirectionalLoggingWriteActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static CommandData GetSubmitCommandData(EulearActionParams eulearActionParams)
        {
            PropertyItem omniDirectionalLoggingModule =
                eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.LoggingModules][
                    OmniDirectionalLoggingPropertyItemIds.OmniDirectionalLoggingModule];
            bool enabled = omniDirectionalLoggingModule[OmniDirectionalLoggingPropertyItemIds.Enabled].AsBool();
            // The decimal-to-int cast truncates toward zero, so 7.6 becomes 7; a value outside the
            // int range throws OverflowException before the range checks.
            int omniCount =
                (int)omniDirectionalLoggingModule[OmniDirectionalLoggingPropertyItemIds.OmniCount].GetDecimal();
            int directionalCount =
                (int)omniDirectionalLoggingModule[OmniDirectionalLoggingPropertyItemIds.DirectionalCount].GetDecimal();

            // Both counts must lie in 0 to 16777215 (0xFFFFFF, the largest 24-bit value), and this
            // is checked before the command data is built.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("OmniCount", string.Empty, omniCount, 0M, 16777215M);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("DirectionalCount", string.Empty, directionalCount, 0M, 16777215M);

            // Enabled is encoded as 1 or 0. The masks keep only the low 24 bits, which leaves
            // counts that passed the range checks unchanged, so Enabled true with counts 7 and 30
            // gives {1, 7, 30}.
            var data = new[] { enabled ? 1L : 0L, omniCount & 0xFFFFFF, directionalCount & 0xFFFFFF };
            var result = new CommandData(EzairoOmniDirectionalLoggingWriteCommandId, data);
            return result;
        }
    }
}
