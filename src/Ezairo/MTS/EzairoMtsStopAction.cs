/*
 * Ends MTS stimulus mode by sending the same all-zero six-word payload as
 * EzairoMtsStimulateAction.ExitStimulusMode. Its action definition has no properties, and it is
 * public with no tags.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.MTS
{
    using System.Collections.Generic;

    using PropertyItems;

    using static PropertyItems.PropertyItemIds.MTS.MtsStopActionIds;

    /// <summary>
    /// Ezairo MTS stop action.
    /// </summary>
    internal class EzairoMtsStopAction : EulearAction
    {
        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // No properties are read or validated, so the exit payload is sent whatever the
            // parameters contain.
            EzairoMtsStimulateAction.ExitStimulusMode(eulearActionParams);
            return EmptyActionResult;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(Action);
        }

        /// <inheritdoc />
        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <inheritdoc />
        public override bool IsPublic()
        {
            return true;
        }
    }
}
