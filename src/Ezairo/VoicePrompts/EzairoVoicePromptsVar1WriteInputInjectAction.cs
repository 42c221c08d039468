namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    using System.Collections.Generic;

    using TorreVik.Eulear.EulearApi.PropertyItems;

    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemExtensions;
    using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds;
    using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts.VoicePromptsWriteInputInjectActionIds;

    /// <summary>
    /// Implements VoicePrompts write input inject functionality.
    /// </summary>
    internal class EzairoVoicePromptsVar1WriteInputInjectAction : EulearAction
    {
        /// <summary>
        /// VoicePrompts write input inject action.
        /// </summary>
        /// <param name="eulearActionParams">Action information.</param>
        /// <returns>Resulting Property Items from this Action.</returns>
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            var connectionAgent = eulearActionParams.ConnectionAgent;

            // The flag is taken from the module's stored InjectAtInput property, not from any
            // action parameter. Set that property before running this action.
            var injectAtInput = eulearActionParams.DeviceToActOn.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule][VoicePromptsPropertyItemIds.InjectAtInput].AsBool();
            var commandId = EzairoVoicePromptsCommandCalculator.GetWriteInputInjectCommand();
            // The command takes a single data word: 1 for injection at the input, 0 otherwise.
            long[] data = { injectAtInput ? 1 : 0 };
            // This changes only the injection point. Volume words already written for prompts were
            // calculated for whichever mode was set when they were written.
            connectionAgent.SendData(commandId, data);

            return EmptyActionResult;
        }

        /// <summary>
        /// Creates the definition for this Action.
        /// </summary>
        /// <returns>Newly created Action definition.</returns>
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(VoicePromptsWriteInputInjectActionIds.Action);
        }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        /// <returns>Tags.</returns>
        public override IEnumerable<string> GetTags()
        {
            return StandardTags.EmptyTags;
        }

        /// <summary>
        /// Gets a value indicating whether or not method is public.
        /// </summary>
        /// <returns>True if method is public; false otherwise.</returns>
        public override bool IsPublic()
        {
            return true;
        }
    }
}
