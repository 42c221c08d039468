/*
 * Maps the program's mixed-mode choice to an input mode id: 5 for FrontAndTelecoil and 6 for any
 * other choice. Unlike the gain adjust and record data actions, it reads the mixed-mode property
 * without first checking that the input module choice is mixed mode.
 */
namespace TorreVik.Eulear.EulearApi.Ezairo.MixedMode
{
    using PropertyItems;
    using PropertyItems.Choices;

    using static PropertyItems.PropertyItemIds.Framework.StandardInternalActionIds;
    using static PropertyItems.PropertyItemIds.MixedMode.MixedModePropertyItemIds;

    /// <summary>
    /// Mixed mode input mode name identifier action.
    /// </summary>
    internal class EzairoMixedModeVar0InputModeNameIdAction : InputModeNameIdAction
    {
        private const int FrontTelecoilInputModeId = 5;
        private const int FrontDaiInputModeId = 6;

        /// <summary>
        /// Initializes a new instance of the <see cref="EzairoMixedModeVar0InputModeNameIdAction"/> class.
        /// </summary>
        public EzairoMixedModeVar0InputModeNameIdAction()
            : base(MixedModeModule)
        {
        }

        /// <inheritdoc />
        public override int GetInputModeId(EulearActionParams eulearActionParams)
        {
            var mixedModeChoice = eulearActionParams
                .PropertyToActOn[MixedModeModule][MixedMode].AsChoice().Value;
                
            // Every choice other than FrontAndTelecoil falls through to the DAI id.
            var inputModeId = mixedModeChoice.Equals(MixedModeChoice.FrontAndTelecoil) 
                                  ? FrontTelecoilInputModeId
                                  : FrontDaiInputModeId;
            return inputModeId;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            // The definition id joins the input module property id with the naming suffix.
            return new PropertyGroup(InputModulePropertyItemId + InputModeNameIdActionSuffix);
        }
    }
}
