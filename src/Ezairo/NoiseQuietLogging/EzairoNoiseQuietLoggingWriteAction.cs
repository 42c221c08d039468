/*
 * Writes the noise/quiet logging settings from the module's properties to the device.
 * GetSubmitCommandData reads Enabled, NoiseCount and QuietCount, range-checks both counts and
 * packs them with the enabled flag into three longs. DoAction then sends those longs under the
 * write command, sized to 16 values.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseQuietLogging;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.NoiseQuietLogging
{
    internal class EzairoNoiseQuietLoggingWriteAction : EulearAction
    {
        private const int EzairoNoiseQuietLoggingWriteCommandId = 0x800232;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            ConnectionAgent connectionAgent = eulearActionParams.ConnectionAgent;
            CommandData data = GetSubmitCommandData(eulearActionParams);
            // Sized to 16 values with 0L as the fill, so the three data values go out followed by
            // zeros, for example 1, 40, 12, 0, …, 0.
            connectionAgent.SendData(data.CommandId, data.Data.PadOrTruncate(16, 0L));
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(NoiseQuietLoggingWriteActionIds.Action);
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
            PropertyItem noiseQuietLoggingModule =
                eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.LoggingModules][
                    NoiseQuietLoggingPropertyItemIds.NoiseQuietLoggingModule];
            bool enabled = noiseQuietLoggingModule[NoiseQuietLoggingPropertyItemIds.Enabled].AsBool();
            // The decimal-to-int cast drops any fraction toward zero, so 12.9 becomes 12; a value
            // beyond the int range throws OverflowException before the range check runs.
            int noiseCount =
                (int)noiseQuietLoggingModule[NoiseQuietLoggingPropertyItemIds.NoiseCount].GetDecimal();
            int quietCount = (int)noiseQuietLoggingModule[NoiseQuietLoggingPropertyItemIds.QuietCount].GetDecimal();

            // 16777215 is 0xFFFFFF, the largest 24-bit value; both checks run before any command
            // data is built.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("NoiseCount", string.Empty, noiseCount, 0M, 16777215M);
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange("QuietCount", string.Empty, quietCount, 0M, 16777215M);

            // Enabled becomes 1 or 0. The 24-bit masks leave unchanged any count that passed the
            // range check, so Enabled true with counts 40 and 12 gives {1, 40, 12}.
            var data = new[] { enabled ? 1L : 0L, noiseCount & 0xFFFFFF, quietCount & 0xFFFFFF };
            var result = new CommandData(EzairoNoiseQuietLoggingWriteCommandId, data);
            return result;
        }
    }
}
