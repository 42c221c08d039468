/*
 * Reads the noise/quiet logging state from the device and stores it in the module's properties.
 * DoAction asks the connection for three values under one read command and passes them to
 * SetReadValuesIntoProperties. That method sets Enabled from the first value and, only when
 * logging is enabled, sets NoiseCount and QuietCount from the second and third.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.NoiseQuietLogging;

namespace TorreVik.Eulear.EulearApi.Ezairo.NoiseQuietLogging
{
    internal class EzairoNoiseQuietLoggingReadAction : EulearAction
    {
        private const int EzairoNoiseQuietLoggingReadCommandId = 0x801232;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // At least three values must come back; with fewer, the indexing in
            // SetReadValuesIntoProperties throws ArgumentOutOfRangeException.
            IEnumerable<long> readValues = eulearActionParams.ConnectionAgent.ReadData(EzairoNoiseQuietLoggingReadCommandId, 3);
            SetReadValuesIntoProperties(
                eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.LoggingModules][NoiseQuietLoggingPropertyItemIds.NoiseQuietLoggingModule],
                readValues);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(NoiseQuietLoggingReadActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static void SetReadValuesIntoProperties(PropertyItem noiseQuietLoggingModule,
                                                        IEnumerable<long> readValues)
        {
            List<long> values = readValues.ToList();
            // Any nonzero first value counts as enabled. For example, [1, 40, 12] sets Enabled
            // true, NoiseCount 40 and QuietCount 12, while [0, 40, 12] sets only Enabled, to
            // false.
            bool enabled = values[0] != 0;
            long noiseCount = values[1];
            long quietCount = values[2];

            noiseQuietLoggingModule[NoiseQuietLoggingPropertyItemIds.Enabled].SetBool(enabled);
            // After a disabled read, both counts keep whatever values they held before.
            if (!enabled)
            {
                return;
            }
            noiseQuietLoggingModule[NoiseQuietLoggingPropertyItemIds.NoiseCount].SetDecimal(noiseCount);
            noiseQuietLoggingModule[NoiseQuietLoggingPropertyItemIds.QuietCount].SetDecimal(quietCount);
        }
    }
}
