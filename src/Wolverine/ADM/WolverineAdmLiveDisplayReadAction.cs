/*
 * Reads a block from the device, unpacks it and turns the first unpacked word into a microphone
 * weighting, returned as the action's only property item. Results above 1 are not returned as
 * such. The action definition is an empty group named by the action id.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ADM;
using TorreVik.Eulear.Utilities;
using WordRepacker = TorreVik.Eulear.Utilities.WordRepacker;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADM
{
    internal class WolverineAdmLiveDisplayReadAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var rxData = eulearActionParams.ConnectionAgent.ReadData(1069, 3);

            var unpacked = WordRepacker.Word20BitToBytes.Unpack(rxData).ToArray();

            // Dividing by 2^19 (524288) scales the word before rounding to two places; for
            // example, 262144 becomes 0.5.
            var value = CommonMath.StandardRound((decimal) unpacked[0] / (1 << 19), 2);
            // Any result above 1 is reported as 0, not clamped to 1.
            var cappedValue = value > 1 ? 0 : value;
            var microphoneWeighting = new NumericPropertyItem(AdmReadMicWeightingActionIds.Out.MicWeighting) { Value = cappedValue };

            return new[] { microphoneWeighting };
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(AdmReadMicWeightingActionIds.Action);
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
