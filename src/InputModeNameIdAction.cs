/*
 * Base for internal helper actions that produce an input mode id through GetInputModeId instead of
 * running as regular actions. They are not public. They carry only the InputModeNameIdAction tag,
 * which lets callers find them among other actions.
 */
using System;
using System.Collections.Generic;

using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    abstract class InputModeNameIdAction : EulearAction
    {
        protected InputModeNameIdAction(string inputModulePropertyItemId)
        {
            InputModulePropertyItemId = inputModulePropertyItemId;
        }

        public abstract int GetInputModeId(EulearActionParams eulearActionParams);

        public string InputModulePropertyItemId { get; private set; }

        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Any direct run fails with InvalidOperationException, so subclasses are used only
            // through GetInputModeId.
            throw new InvalidOperationException("Invalid operation. InputModeNameIdAction should not be invoked as regular action");
        }

        public override bool IsPublic()
        {
            return false;
        }

        public override IEnumerable<string> GetTags()
        {
            return new string[] { StandardTags.InputModeNameIdAction };
        }
    }
}
