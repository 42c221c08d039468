/*
 * Stops a running MTS stimulus by sending the stimulate action's six zero words on the same
 * configuration command. It takes no parameters, returns an empty result and does not run the mute
 * action.
 */
namespace TorreVik.Eulear.EulearApi.Wolverine.MTS
{
	using System.Collections.Generic;
	using PropertyItems;
	using PropertyItems.PropertyItemIds.MTS;

    internal class WolverineMtsStopAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            WolverineMtsStimulateAction.ExitStimulusMode(eulearActionParams);
            return EmptyActionResult;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(MtsStopActionIds.Action);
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
