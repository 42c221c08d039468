/*
 * Sends a requested program and volume step to the remote control module. The two inputs declared
 * by CreateActionDefinition are read, converted to device words, packed with Word20BitToBytes and
 * sent with command 591. The action returns no items.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.RemoteControl
{
    using System.Collections.Generic;
    using PropertyItems.PropertyItemIds.RemoteControl;
    using PropertyItems;
    using Utilities;
    using Utilities.WordRepacker;

    internal class WolverineRemoteControlRequestProgramVolumeAction : EulearAction
    {
        private const long WriteCommandId = 591;

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var volumeStepToSetPropertyItem = eulearActionParams.PropertyToActOn[RemoteControlSetProgramAndVolumeStepActionIds.VolumeStepToSet_dB];
            var programIndexToSetPropertyItem = eulearActionParams.PropertyToActOn[RemoteControlSetProgramAndVolumeStepActionIds.ProgramIndexToSet];

            // The requested volume step is converted to a signed S19F0 fixed-point word.
            var volumeStepToSet = FixedPointType.S19F0.DecimalToFixedPoint(volumeStepToSetPropertyItem.AsNumeric().Value);
            // The index is zero-based in the properties and one-based on the device, matching the
            // -1 done by the read action, so index 2 is sent as 3. The cast drops any fraction.
            var programToSet = (long)programIndexToSetPropertyItem.AsNumeric().Value + 1;

            // The volume step word goes first and the program word second.
            var longsToSend = new[] { volumeStepToSet, programToSet };
            var bytesOfLongsToSend = Word20BitToBytes.Pack(longsToSend);

            eulearActionParams.ConnectionAgent.SendData(WriteCommandId, bytesOfLongsToSend);

            return new PropertyItem[] { };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            var propertyItems = new[]
            {
                new NumericPropertyItem(RemoteControlSetProgramAndVolumeStepActionIds.VolumeStepToSet_dB),
                new NumericPropertyItem(RemoteControlSetProgramAndVolumeStepActionIds.ProgramIndexToSet),
            };

            return new PropertyGroup(RemoteControlSetProgramAndVolumeStepActionIds.Action, propertyItems);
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
