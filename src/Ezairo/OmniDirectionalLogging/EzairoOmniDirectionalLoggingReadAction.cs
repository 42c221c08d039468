/*
 * Reads the omni/directional logging state from the device into the module's properties. DoAction
 * requests three values with one read command and passes them to SetReadValuesIntoProperties. That
 * method sets Enabled from the first value and, only when logging is enabled, sets OmniCount and
 * DirectionalCount from the second and third.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.OmniDirectionalLogging;

namespace TorreVik.Eulear.EulearApi.Ezairo.OmniDirectionalLogging
{
    internal class EzairoOmniDirectionalLoggingReadAction : EulearAction
    {
        private const int EzairoOmniDirectionalLoggingReadCommandId = 0x801242;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // At least three values must come back; with fewer, values[2] in
            // SetReadValuesIntoProperties throws ArgumentOutOfRangeException.
            IEnumerable<long> readValues =
                eulearActionParams.ConnectionAgent.ReadData(EzairoOmniDirectionalLoggingReadCommandId, 3);
            SetReadValuesIntoProperties(
                eulearActionParams.DeviceToActOn.Properties[StandardPropertyItemIds.LoggingModules][
                    OmniDirectionalLoggingPropertyItemIds.OmniDirectionalLoggingModule], readValues);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return
                new PropertyGroup(OmniDirectionalLoggingReadActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        public override bool IsPublic()
        {
            return true;
        }

        private static void SetReadValuesIntoProperties(PropertyItem omniDirectionalLoggingModule,
                                                        IEnumerable<long> readValues)
        {
            // The sequence is materialized once so that the three indexed reads below do not
            // enumerate it again.
            List<long> values = readValues.ToList();
            // Any nonzero first value means enabled. For example, [1, 7, 30] sets Enabled true,
            // OmniCount 7 and DirectionalCount 30, while [0, 7, 30] sets only Enabled, to false.
            bool enabled = values[0] != 0;
            long omniCount = values[1];
            long directionalCount = values[2];

            omniDirectionalLoggingModule[OmniDirectionalLoggingPropertyItemIds.Enabled].SetBool(enabled);
            // When logging is disabled, both counts keep their previous property values rather
            // than being cleared.
            if (!enabled)
            {
                return;
            }
            omniDirectionalLoggingModule[OmniDirectionalLoggingPropertyItemIds.OmniCount].SetDecimal(omniCount);
            omniDirectionalLoggingModule[OmniDirectionalLoggingPropertyItemIds.DirectionalCount].SetDecimal(
                directionalCount);
        }
    }
}
