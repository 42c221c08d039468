/*
 * Finds the numeric input mode ID for the input module chosen in the acted-on properties. It looks
 * for the single action tagged as an input mode name ID action whose module ID matches the chosen
 * name, asks that action for the ID, and returns it as one numeric item.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi
{
    #region ACTION

    internal class GetInputModeIdAction : EulearAction
    {
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var actionProperties = eulearActionParams.PropertyToActOn;
            // The chosen choice's identifier is the name used to match actions below.
            var inputModeName = actionProperties[StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier;

            // OfType quietly skips tagged actions of any other type, whereas GetGainAdjustAction
            // throws for such actions.
            InputModeNameIdAction[] inputModeNameIDActions = eulearActionParams.ActionStore.GetEulearActionsWithTag(StandardTags.InputModeNameIdAction).OfType<InputModeNameIdAction>().Where(x => x.InputModulePropertyItemId == inputModeName).ToArray();
            // Exactly one match is required; zero matches and more than one match each throw with
            // the module name.
            if (inputModeNameIDActions.Length == 0)
            {
                throw new InvalidOperationException(string.Format("Cannot get Input Mode ID. No InputModeNameIdAction found for input module {0}", inputModeName));
            }
            if (inputModeNameIDActions.Length > 1)
            {
                throw new InvalidOperationException(string.Format("Cannot get Input Mode ID. More than one InputModeNameIdAction found for input module {0}", inputModeName));
            }

            InputModeNameIdAction inputModeNameIDAction = inputModeNameIDActions[0];
            int inputModeId = inputModeNameIDAction.GetInputModeId(eulearActionParams);

            return new[] { PropertyItems.PropertyItemFactories.StandardPropertyItemFactories.CreateNumericItem(
                GetInputModeIdActionIds.Out.InputModeId, inputModeId)};
        }

        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(GetInputModeIdActionIds.Action);
        }

        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <summary>
        /// This action is not public.
        /// </summary>
        public override bool IsPublic() { return false; }
    }

    #endregion
}
