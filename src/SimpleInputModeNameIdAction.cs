using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
    /// <summary>
    /// Simple inputmode action with inputmode that is equal for all programs and
    /// it does not depend on levels of other modules
    /// </summary>
    internal class SimpleInputModeNameIdAction : InputModeNameIdAction
    {
        public SimpleInputModeNameIdAction(string inputModulePropertyItemId, int inputModeId)
            : base(inputModulePropertyItemId)
        {
            this.InputModeId = inputModeId;
        }

        public int InputModeId { get; private set; }

        /// <summary>
        /// The same id is returned for every program, whatever the params.
        /// </summary>
        public override int GetInputModeId(EulearActionParams eulearActionParams)
        {
            return this.InputModeId;
        }

        public override PropertyGroup CreateActionDefinition()
        {
            // The name is the input module id plus the standard suffix, so the action is found
            // under its module's id.
            return new PropertyGroup(this.InputModulePropertyItemId + PropertyItemIds.Framework.StandardInternalActionIds.InputModeNameIdActionSuffix);
        }
    }
}
