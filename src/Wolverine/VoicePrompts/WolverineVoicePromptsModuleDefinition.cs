/*
 * Publishes voice-prompt module 24, variant 1, when the firmware has it. It reports the module
 * number as consumed, builds a property group with one entry per prompt event, and creates six
 * actions. Support is recomputed from FirmwareInfo on each call, so the three entry points agree
 * without holding shared state. The actions share one event-name-to-id map built from the program
 * count. They also share one volume calculator picked by module version, so every action that
 * touches volume converts dB the same way for a given firmware.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;

namespace TorreVik.Eulear.EulearApi.Wolverine.VoicePrompts
{
    internal class WolverineVoicePromptsModuleDefinition : BaseModuleDefinitionImpl
    {
        private const int VoicePromptsModuleNumber = 24;
        private const int SupportedVariantNumber = 1;

        public override IEnumerable<int> GetConsumedModuleNumbers(FirmwareInfo firmwareInfo)
        {
            // Unless the module passes one of the two version checks in VoicePromptsSupportInfo,
            // nothing is consumed. CreateProperties and CreateActions likewise fall back to null
            // and NoActions.
            if (!GetVoicePromptsSupportInfo(firmwareInfo).AnyVersionSupported)
            {
                return NoModulesConsumed;
            }

            return new[] { VoicePromptsModuleNumber };
        }

        public override PropertyGroup CreateProperties(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            if (GetVoicePromptsSupportInfo(firmwareInfo).AnyVersionSupported)
            {
                return CreateProperties(firmwareInfo.NumPrograms);
            }

            // A null group, not an empty one, is the result for firmware without a supported
            // voice-prompt module.
            return null;
        }

        public override IEnumerable<EulearAction> CreateActions(ModuleDefinitionParams moduleDefinitionParams)
        {
            var firmwareInfo = moduleDefinitionParams.FirmwareInfo;
            var supportInfo = GetVoicePromptsSupportInfo(firmwareInfo);
            if (supportInfo.AnyVersionSupported)
            {
                var eventsInfo = CreateVoicePromptEventsInfo(firmwareInfo.NumPrograms);
                WolverineVoicePromptsVolumeCalculator volumeCalculator;
                // Firmware passing the IsWithin(2, 2) check gets the second calculator, whose dB
                // scale is shifted. Any other supported firmware passed IsWithin(1, 1) and uses
                // the first. If both checks pass, the second wins.
                if (supportInfo.Version122Supported)
                {
                    volumeCalculator = new WolverineVoicePromptsVolumeCalculator2();
                }
                else
                {
                    volumeCalculator = new WolverineVoicePromptsVolumeCalculator1();
                }
                // Every action except the max-samples one receives the same eventsInfo instance,
                // so event choices and ids match across all of them.
                return new EulearAction[]
                {
                    new WolverineVoicePromptsWriteAction(eventsInfo, volumeCalculator),
                    new WolverineVoicePromptsReadHeaderAction(eventsInfo, volumeCalculator),
                    new WolverineVoicePromptsPlayAction(eventsInfo),
                    new WolverineVoicePromptsSetEnabledStateAction(eventsInfo),
                    new WolverineVoicePromptsSetVolumeAction(eventsInfo, volumeCalculator),
                    new WolverineVoicePromptsGetMaxSamplesAction()
                };
            }

            return NoActions;
        }

        public override IEnumerable<string> GetTags()
        {
            return new[] { StandardTags.TopLevelModule };
        }

        private static PropertyGroup CreateProperties(int numPrograms)
        {
            // The events info built from the same name-to-id map supplies the property items here
            // and the ids the actions send, keeping names and ids in step.
            var voiceModuleProperties = CreateVoicePromptEventsInfo(numPrograms).CreateModulePropertyItems();
            SetDefaultVolume(voiceModuleProperties);
            return voiceModuleProperties;
        }

        private static void SetDefaultVolume(IEnumerable<PropertyItem> voicePromptEvents)
        {
            foreach (var eventProperty in voicePromptEvents)
            {
                // Every event starts at -10 dB. The chosen volume calculator turns this into the
                // DSP value when an action writes it.
                eventProperty[VoicePromptsPropertyItemIds.Volume_dB].AsNumeric().Value = -10;
            }
        }

        private static WolverineVoicePromptEventsInfo CreateVoicePromptEventsInfo(int numPrograms)
        {
            // The low-battery warning always gets id 0 and program i gets i + 1. With 3 programs
            // the map is LowBatteryWarning→0, Program(0)→1, Program(1)→2, Program(2)→3. A zero or
            // negative program count leaves only the warning entry.
            var events = new Dictionary<string, int> { { VoicePromptsPropertyItemIds.LowBatteryWarning, 0 } };
            for (var i = 0; i < numPrograms; i++)
            {
                events[VoicePromptsPropertyItemIds.Program(i)] = i + 1;
            }

            return new WolverineVoicePromptEventsInfo(events);
        }

        private static VoicePromptsSupportInfo GetVoicePromptsSupportInfo(FirmwareInfo firmwareInfo)
        {
            // VoicePromptsSupportInfo treats a null module info as no version supported.
            return new VoicePromptsSupportInfo(firmwareInfo.GetModuleInfoIfExistsFor(VoicePromptsModuleNumber, SupportedVariantNumber));
        }

        /// <summary>
        /// Wraps the module info so both version checks are null-safe and can be combined into
        /// AnyVersionSupported.
        /// </summary>
        private class VoicePromptsSupportInfo
        {
            public VoicePromptsSupportInfo(FirmwareModuleInfo voicePromptsModuleInfo)
            {
                VoicePromptsModuleInfo = voicePromptsModuleInfo;
            }

            private FirmwareModuleInfo VoicePromptsModuleInfo { get; set; }

            public bool AnyVersionSupported => Version111Supported || Version122Supported;

            public bool Version111Supported => VoicePromptsModuleInfo != null && VoicePromptsModuleInfo.ModuleVersion.IsWithin(1, 1);
            public bool Version122Supported => VoicePromptsModuleInfo != null && VoicePromptsModuleInfo.ModuleVersion.IsWithin(2, 2);
        }
    }
}
