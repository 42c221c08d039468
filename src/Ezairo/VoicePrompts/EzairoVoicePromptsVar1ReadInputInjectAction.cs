/*
 * Reads the device's inject-at-input setting with a single one-word read and stores it on the
 * voice prompts module's InjectAtInput property, returning no output items. The set-volume action
 * reads that same property when it builds its volume word.
 */
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;

namespace TorreVik.Eulear.EulearApi.Ezairo.VoicePrompts
{
    internal class EzairoVoicePromptsVar1ReadInputInjectAction : EulearAction
    {
        /// <inheritdoc />
        public override IEnumerable<PropertyItem> DoAction(EulearActionParams eulearActionParams)
        {
            // Read from Device
            var voicePromptsReadInputInjectCommand = EzairoVoicePromptsCommandCalculator.GetReadInputInjectCommand();
            // Any nonzero word counts as true, and First throws if the read returns no words.
            var injectAtInputConfig = eulearActionParams.ConnectionAgent.ReadData(voicePromptsReadInputInjectCommand, 1).First() != 0;

            var device = eulearActionParams.DeviceToActOn;
            device.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule][VoicePromptsPropertyItemIds.InjectAtInput].SetBool(injectAtInputConfig);
            // The value is kept only on the device object; no output items carry it.
            return EmptyActionResult;
        }

        /// <inheritdoc />
        public override PropertyGroup CreateActionDefinition()
        {
            return new PropertyGroup(VoicePromptsReadInputInjectActionIds.Action);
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
